/*
 * A popup that the caller fills with one prompt before showing it. StartDataCollection adds an
 * instruction and a Continue button; StopDataCollection adds a level question with Yes and Cancel.
 * Continue or Yes sends a StartGettingData or StopGettingData message through MessagingCenter and
 * closes the popup, while Cancel only closes it. ButtonClicked lets just the first of these taps
 * do anything.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LevelerPopup : Rg.Plugins.Popup.Pages.PopupPage
	{
		public bool preventBackButton { get; set; }
		public string imagePath { get; set; }
        /// <summary>
        /// Set by Continue or Yes; after that, every handler here skips its work, so a double tap
        /// cannot send a second message or pop twice.
        /// </summary>
        public Boolean ButtonClicked { get; set; }

        public LevelerPopup()
		{
			InitializeComponent();
			imagePath = "Dalvotra.images.";
            ButtonClicked = false;
            preventBackButton = true;
		}


        /// <summary>
        /// Appends to the XAML-declared stack; calling this twice adds a second label and button.
        /// </summary>
        public void StartDataCollection()
		{
            Label message2 = new Label
            {
                Text = "The Lev'ler function will now run. Tap the chart when the data point moves near the green (0,0) center point.",
                TextColor = Color.FromHex("#565656"),
				FontSize = 20,
				HorizontalOptions = LayoutOptions.Center

            };

            Button trueButton = new Button
			{
				Text = "Continue",
				BackgroundColor = Color.FromHex("#008bce"),
				TextColor = Color.White,
				Margin = new Thickness(0, 0, 0, 10)
			};
			trueButton.Clicked += this.ContinueButton_Clicked;
			//Add Items to Stacklayout
			stack.Children.Add(message2);
			stack.Children.Add(trueButton);

        }

		public void StopDataCollection()
		{
            Label message = new Label
			{
				Text = "Is the unit level? Selecting yes will close the Lev'ler page.",
				TextColor = Color.FromHex("#565656"),
				FontSize = 20,
				HorizontalOptions = LayoutOptions.Center

			};

         
			Button trueButton = new Button
            {
                Text = "Yes",
                BackgroundColor = Color.FromHex("#008bce"),
                TextColor = Color.White,
				Margin = new Thickness(0, 0, 0, 10)
			};


			Button cancelButton = new Button
			{
				Text = "Cancel",
				BackgroundColor = Color.FromHex("#008bce"),
				TextColor = Color.White,
				Margin = new Thickness(0, 0, 0, 10),
				IsVisible = true
			};
			// One 50-unit row, with Cancel in column 0 and Yes in column 1, so Cancel sits on the
			// left.
			Grid horizontal = new Grid();
			horizontal.Padding = new Thickness(20, 10, 20, 0);
			horizontal.RowDefinitions.Add(
				new RowDefinition { Height = new GridLength(50) }
			);

			horizontal.Children.Add(trueButton, 1, 0);
			horizontal.Children.Add(cancelButton, 0, 0);
			trueButton.Clicked += this.AcceptButton_Clicked;
			cancelButton.Clicked += this.CancelButton_Clicked;
			//Add Items to Stacklayout
			stack.Children.Add(message);
			stack.Children.Add(horizontal);
		}

		/// <summary>
		/// Leaves ButtonClicked false and sends nothing, so the caller gets no message on cancel.
		/// </summary>
		async void CancelButton_Clicked(object sender, EventArgs e)
		{
			if (!ButtonClicked)
			{

				await PopupNavigation.Instance.PopAsync(true);
			}
		}

		async void AcceptButton_Clicked(object sender, EventArgs e)
		{
			if (!ButtonClicked)
			{

				ButtonClicked = true;
				StopGettingData message = new StopGettingData
				{
					message = "refresh"
				};
				// The send is posted to the main thread rather than run inline, and the pop starts
				// without waiting for it.
				Device.BeginInvokeOnMainThread(() =>
				{
					MessagingCenter.Send(message, "StopGettingData"); ;
				});
				await PopupNavigation.Instance.PopAsync(true);
			}
		}

		async void ContinueButton_Clicked(object sender, EventArgs e)
		{
			if (!ButtonClicked)
			{

				ButtonClicked = true;
				StartGettingData message = new StartGettingData
				{
					message = "refresh"
				};
				Device.BeginInvokeOnMainThread(() =>
				{
					MessagingCenter.Send(message, "StartGettingData"); ;
				});
				await PopupNavigation.Instance.PopAsync(true);
			}
		}

		protected override void OnAppearing()
		{
			
			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{

			base.OnDisappearing();
		}

		/// <summary>
		/// Both paths return true, so the default back action never runs; the popup closes itself
		/// only when preventBackButton is false, and the constructor sets it to true.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			if(!preventBackButton)
            {
				PopupNavigation.Instance.PopAsync(true);
				return true;
			}

            return true;
        }
 

	}
}
