/*
 * Shows a popup that asks for a new APN, sends it to a device through an ISendCommand service, and
 * swaps the form for a waiting view and then a success or error view. The constructor builds every
 * view and wires the Accept handler as a closure over them and over one shared command object.
 * ButtonClicked gates taps: Accept sets it, a one-second timer clears it through OnDelayOver, and
 * closeEvent ignores Cancel or Continue while it is set. On success the new APN is broadcast
 * through MessagingCenter.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Dalvotra.Utility;

using Rg.Plugins.Popup.Pages;
using Rollbar;

namespace Dalvotra

{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class APNPopup : Rg.Plugins.Popup.Pages.PopupPage
  {
    /// <summary>
    /// True from an Accept tap until the one-second timer clears it; while true, closeEvent does
    /// not close the popup.
    /// </summary>
    public bool ButtonClicked { get; set; }
    public string imagePath { get; set; }

    public APNPopup()
    {
      // Must run before anything touches title or stack, which are set up by the XAML.
      InitializeComponent();

      title.TextColor = DalvotraColors.DalvotraBlue();

      ButtonClicked = false;
      imagePath = "Dalvotra.images.";

      Label warning = new Label
      {
        Text = "Warning", 
        FontSize = App.fontSize, 
        TextColor = Color.Red,
        FontAttributes = FontAttributes.Bold
      };
      warning.Margin = new Thickness(0, 0, 0, 30);
      warning.HorizontalOptions = LayoutOptions.Center;
      warning.VerticalOptions = LayoutOptions.Center;

      Label mainText = new Label
      {
        Text = "Only change the APN if you have changed your SIM card and have updated the ConnecT firmware necessary to support your new SIM card.", 
        FontSize = App.fontSize,
        TextColor = Color.FromHex("#565656")
      };
      mainText.Margin = new Thickness(0, 0, 0, 30);
      mainText.HorizontalOptions = LayoutOptions.Center;
      mainText.VerticalOptions = LayoutOptions.Center;

      Label APNLabel = new Label
      {
        Text = "APN",
        FontSize = App.fontSize,
        TextColor = Color.FromHex("#565656")
      };
      APNLabel.Margin = new Thickness(10, 10, 0, 0);

      Entry APNEntry = new Entry
      {
        Placeholder = "Enter APN",
        FontSize = App.fontSize,
        TextColor = Color.FromHex("#565656")
      };
      APNEntry.Margin = new Thickness(10, 10, 0, 0);

      Button AcceptButton = new Button()
      {
        Text = "Accept",
        FontSize = App.fontSize,
        BackgroundColor = Color.FromHex("#008bce"), 
        TextColor = Color.White
      };
      AcceptButton.Margin = new Thickness(0, 0, 0, 10);

      Button CancelButton = new Button()
      {
        Text = "Cancel", 
        FontSize = App.fontSize,
        BackgroundColor = Color.FromHex("#008bce"), 
        TextColor = Color.White
      };
      CancelButton.Margin = new Thickness(0, 0, 0, 10);
      // Cancel and Continue both close the popup through closeEvent.
      CancelButton.Clicked += closeEvent;

      Button ContinueButton = new Button()
      {
        Text = "Continue", 
        FontSize = App.fontSize,
        BackgroundColor = Color.FromHex("#008bce"), 
        TextColor = Color.White
      };
      ContinueButton.Margin = new Thickness(0, 0, 0, 10);
      ContinueButton.Clicked += closeEvent;

      Grid buttongrid = new Grid();
      buttongrid.Padding = new Thickness(20, 10, 20, 20);

      // One 50-unit row; adding children at column 1 makes the grid create two columns, Cancel on
      // the left and Accept on the right.
      buttongrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
      buttongrid.Children.Add(AcceptButton, 1, 0);
      buttongrid.Children.Add(CancelButton, 0, 0);

      stack.Children.Add(warning);
      stack.Children.Add(mainText);
      stack.Children.Add(APNLabel);
      stack.Children.Add(APNEntry);
      stack.Children.Add(buttongrid);

      // The waiting and result views are built now but are added to the stack only after a
      // non-empty APN is accepted.
      Label WaitingLabel = new Label
      {
        Text = "Please wait for ConnecT to change the APN...",
        TextColor = Color.FromHex("#565656"),
        FontSize = App.fontSize,
        HorizontalOptions = LayoutOptions.Center
      };

      ActivityIndicator activityIndicator = new ActivityIndicator
      {
        IsRunning = true,
        HorizontalOptions = LayoutOptions.Center,
        VerticalOptions = LayoutOptions.Center,
        Color = DalvotraColors.DalvotraBlue(),
        IsEnabled = true
      };

      Label SuccessLabel = new Label
      {
        Text = "The APN has been changed.", 
        TextColor = Color.FromHex("#565656"), 
        FontSize = App.fontSize,
        HorizontalOptions = LayoutOptions.Center
      };

      Label ErrorLabel = new Label
      {
        Text = "There was an error communicating to the device. Please try again later.", 
        TextColor = Color.FromHex("#565656"), 
        FontSize = App.fontSize,
        HorizontalOptions = LayoutOptions.Center
      };

      // Next's upper bound is exclusive, so the id is a string from "0" to "998".
      string commandID = new Random().Next(0, 999).ToString();
      // The "as string" cast gives null for a stored value that is not a string.
      string password = Application.Current.Properties["password"] as string;
      string IP = Application.Current.Properties["ConnectIP"] as string;

      // Built once and captured by the Accept handler, which fills in SetAPN and APN before
      // sending.
      CommandObject commandObject = new CommandObject
      {
        CommandDestination = "ConnecT", DestinationIP = IP,
        resourceid = commandID, admin_Password = password
      };

      // Declared before the lambda is assigned so the lambda can refer to itself and unsubscribe.
      EventHandler OnButtonClicked = null;
      OnButtonClicked = async (sender, e) =>
      {
        // Drops repeat taps until OnDelayOver clears the flag.
        if (ButtonClicked == true)
          return;
        
        ButtonClicked = true;
      
        try
        {
          // With an empty entry nothing is sent and the form stays visible; the timer below still
          // reopens the gate after one second.
          if (APNEntry.Text != null && APNEntry.Text.Length > 0)
          {
            // Unsubscribing means a later Accept tap on this popup can never send a second
            // command.
            AcceptButton.Clicked -= OnButtonClicked;

            warning.IsVisible = false;
            mainText.IsVisible = false;
            APNLabel.IsVisible = false;
            APNEntry.IsVisible = false;
            buttongrid.IsVisible = false;

            stack.Children.Add(WaitingLabel);
            stack.Children.Add(activityIndicator);

            commandObject.SetAPN = "yes";
            commandObject.APN = APNEntry.Text;

            // The send runs on a pool thread so it does not block the UI while waiting for the
            // device.
            ResponseObject response = await Task.Run(() => {
              return DependencyService.Get<ISendCommand>().SendCommand(commandObject); });

            // Any value other than "success" shows the error view; a null response throws and is
            // handled in the catch block.
            if (response.task.Equals("success"))
            {
              WaitingLabel.IsVisible = false;
              activityIndicator.IsVisible = false;

              stack.Children.Add(SuccessLabel);
              stack.Children.Add(ContinueButton);

              var message = new UpdateAPNMessage()
              {
                message = APNEntry.Text
              };

              // Subscribers registered for "UpdateAPNMessage" receive the entered APN.
              Device.BeginInvokeOnMainThread(() =>
              {
                MessagingCenter.Send(message, "UpdateAPNMessage");
              });
            }
            else
            {
              // display some fail message
              WaitingLabel.IsVisible = false;
              activityIndicator.IsVisible = false;

              stack.Children.Add(ErrorLabel);
              stack.Children.Add(ContinueButton);
            }
          }

          // Returning false makes the timer fire once, so Continue starts closing the popup one
          // second after the result appears.
          Device.StartTimer(TimeSpan.FromSeconds(1), () =>
          {
            OnDelayOver();

            return false;
          });
        }
        catch (Exception ex1)
        {
          Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex1);
          if (App.displayErrorMSG)
          {
            Console.WriteLine(ex1.ToString());
            PopupPage alert = new PopupPage(true);
            alert.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(alert);
          }
          // Shows the error view only if the waiting view was added and no result view was added
          // yet, so the result views are not added twice.
          if (stack.Children.Contains(WaitingLabel) && !stack.Children.Contains(ContinueButton))
          {
            WaitingLabel.IsVisible = false;
            activityIndicator.IsVisible = false;
            stack.Children.Add(ErrorLabel);
            stack.Children.Add(ContinueButton);
          }

          // Reopens the gate after a failure too, so Cancel or Continue can close the popup.
          Device.StartTimer(TimeSpan.FromSeconds(1), () =>
          {
            OnDelayOver();

            return false;
          });
        }

      };
      AcceptButton.Clicked += OnButtonClicked;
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
    /// Returning true stops the platform from handling Back itself; the popup is removed instead,
    /// and any exception from starting the removal is ignored.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
      try
      {
        Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
      }
      catch { }

      return true;
    }

    /// <summary>
    /// Closing is ignored during the one second after an Accept tap, while ButtonClicked is still
    /// set.
    /// </summary>
    private async void closeEvent(object sender, EventArgs e)
    {
      if (ButtonClicked == true)
        return;

      try
      {
        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
      }
      catch { }
    }

    /// <summary>
    /// The false return value is not used by the timer callback, which returns its own false.
    /// </summary>
    private bool OnDelayOver()
    {
      ButtonClicked = false;
      return false;
    }
  }
}
