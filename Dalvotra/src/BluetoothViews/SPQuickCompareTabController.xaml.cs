/*
 * Builds a two-tab quick-compare screen whose Summary and Locations pages share one view model, so
 * both tabs work on the same data. Each page sits in its own NavigationPage, whose Title becomes
 * the tab label, and both pages get BackAsync as their back action.
 */
using System;
using Dalvotra.BluetoothViews;
using Dalvotra.CustomViews.Components;
using Dalvotra.Models.TowerData;
using Dalvotra.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.BluetoothViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SPQuickCompareTabController : WGStandardPageTabbed
    {

        SPQuickCompareSummaryPage tabOne;
        SPQuickComparePage tabTwo;

        SPQuickCompareViewModel viewModel;
        public SPQuickCompareTabController()
        {
            this.InitializeComponent();

            // Created once and passed to both tabs, so they share a single instance instead of
            // each holding its own.
            viewModel = new SPQuickCompareViewModel();

            tabOne = new SPQuickCompareSummaryPage(BackAsync,viewModel)
            {
                
            };

            NavigationPage tab1NavPage = new NavigationPage(tabOne)
            {
                Title = "Summary",
            };

            tabTwo = new SPQuickComparePage(BackAsync, viewModel);

            NavigationPage tab2NavPage = new NavigationPage(tabTwo)
            {
                Title = "Locations",
            };


            Children.Add(tab1NavPage);
            Children.Add(tab2NavPage);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private async void BackAsync()
        {
            // Pops this tab controller off the navigation stack that pushed it, whichever tab
            // asked for it.
            await Navigation.PopAsync();
        }


    }
}
