/*
 * Shows a quick-compare summary: a bold "Locations Summary" heading above a list bound to the
 * shared view model's summary data, rebuilt in the page's container each time the page appears.
 * The view model comes from the caller and is handed to QuickCompareListCell before any list
 * exists. A tap on the menu button is forwarded to the back delegate the caller supplied.
 */
using System;
using System.Net.NetworkInformation;
using System.Timers;
using Dalvotra.BluetoothViews;
using Dalvotra.CustomViews.Components;
using Dalvotra.CustomViews.HeaderViews;
using Dalvotra.CustomViews.ListViews;
using Dalvotra.CustomViews.ViewCells;
using Dalvotra.Models.TowerData;
using Dalvotra.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.BluetoothViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SPQuickCompareSummaryPage : WGStandardPage
    {


        private SPQuickCompareViewModel viewModel;


        public event BackButtonPressed OnBackbuttonPressed;

        public SPQuickCompareSummaryPage(BackButtonPressed backDelegate, SPQuickCompareViewModel viewModel) : base(true, "Quick Compare", true, "SLMPro")
        {
            this.viewModel = viewModel;
            OnBackbuttonPressed += backDelegate;
            InitializeComponent();


            // QuickCompareListCell gets the shared view model here in the constructor, so it is in
            // place before InitView first builds the list of cells.
            QuickCompareListCell.viewModel = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Console.WriteLine("View Appeared");
            // This runs on every appearance, so the heading and list are replaced with fresh ones
            // bound to the current summaryData each time.
            InitView();
        }


        private void InitView()
        {
            SPQuickCompareListView summaryList = new SPQuickCompareListView()
            {
                ItemsSource = viewModel.summaryData,
            };

            StackLayout summaryStack = new StackLayout()
            {
                Margin = new Thickness(0,10,0,0),
                Children =
                {
                    new SizableFontLabel()
                    {
                        Text = "  Locations Summary",
                        BackgroundColor = Color.White.MultiplyAlpha(.5),
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontAttributes = FontAttributes.Bold,
                        FontSizeFactor = 1.5,
                        Margin = new Thickness(0,0,0,0),
                        HeightRequest = 60,
                    },
                    summaryList
                }
            };

            containerView.Content = summaryStack;
        }

        public override void MenuTap_TappedAsync(object sender, EventArgs e)
        {
            // The back action is the delegate the constructor subscribed; with no subscriber the
            // null-conditional call makes the tap do nothing.
            OnBackbuttonPressed?.Invoke();
        }


    }
}
