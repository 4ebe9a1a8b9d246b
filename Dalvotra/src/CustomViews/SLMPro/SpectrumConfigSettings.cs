/*
 * Shows a spectrum analyzer settings panel: picker rows filled from the view model's setting
 * options, with Cancel and Save buttons beneath. Each picker reports the index the user picks back
 * through the view model's Updated method, tagged with a SettingID. InitView rebuilds the whole
 * view from scratch, once in the constructor and again each time the view model raises
 * OnSettingsOptionsUpdated, so the pickers show the current option lists. Save starts the view
 * model's configuration update; then both buttons raise OnBackgroundTapped. OnSizeAllocated hides
 * the button strip when the view is short relative to its width.
 */
using System;
using Dalvotra.CustomViews.ViewCells;
using Dalvotra.Utility;
using Dalvotra.ViewModels;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.SLMPro
{
    public class SpectrumConfigSettings : ContentView
    {
        SpectrumAnalyzerViewModel viewModel;
        /// <summary>
        /// Kept as a field so OnSizeAllocated can toggle the strip; each InitView replaces it with
        /// the newly built frame.
        /// </summary>
        Frame buttonGridFrame;

        /// <summary>
        /// Raised with no arguments by both Save and Cancel.
        /// </summary>
        public event BackgroundTapped OnBackgroundTapped;
        public SpectrumConfigSettings(SpectrumAnalyzerViewModel viewModel)
        {
            this.viewModel = viewModel;

            InitView();

            // Each time this fires, every cell is built again and replaces the old cells along
            // with their selection handlers.
            viewModel.OnSettingsOptionsUpdated += () =>
            {
                InitView();
            };
        }

        private void InitView()
        {
            var quickCell = new PickerViewCell("Quick Settings", viewModel.QuickSetting.options, viewModel.QuickSetting.currentSelection);
            var startCell = new PickerViewCell("Start", viewModel.StartFrequencySetting.options, viewModel.StartFrequencySetting.currentSelection);
            var stopCell = new PickerViewCell("Stop", viewModel.StopFrequencySetting.options, viewModel.StopFrequencySetting.currentSelection);
            var resolutionCell = new PickerViewCell("Resolution", viewModel.ResolutionSetting.options, viewModel.ResolutionSetting.currentSelection);
            var averageCell = new PickerViewCell("Averageing", viewModel.AveragingSetting.options, viewModel.AveragingSetting.currentSelection);

            // A cell reports only an index; the SettingID tells the view model which option list
            // that index belongs to.
            quickCell.OnSelectedItemWithIndex += (int Index) => viewModel.Updated(SpectrumAnalyzerViewModel.SettingID.QuickSetting, Index);
            startCell.OnSelectedItemWithIndex += (int Index) => viewModel.Updated(SpectrumAnalyzerViewModel.SettingID.StartFrequencySetting, Index);
            stopCell.OnSelectedItemWithIndex += (int Index) => viewModel.Updated(SpectrumAnalyzerViewModel.SettingID.StopFrequencySetting, Index);
            resolutionCell.OnSelectedItemWithIndex += (int Index) => viewModel.Updated(SpectrumAnalyzerViewModel.SettingID.ResolutionSetting, Index);
            averageCell.OnSelectedItemWithIndex += (int Index) => viewModel.Updated(SpectrumAnalyzerViewModel.SettingID.AveragingSetting, Index);

            // Margins are 1.5 on the inner side and 3 on the outer side, so the two buttons meet
            // with a 3-unit gap in total, matching the outer edges.
            var save = new Button() { BackgroundColor = DalvotraColors.DalvotraBlue(), Text = "Save", TextColor = Color.White, CornerRadius = 8, Margin = new Thickness(1.5, 3, 3, 3) };
            var cancel = new Button() { BackgroundColor = DalvotraColors.DalvotraBlue(), Text = "Cancel", TextColor = Color.White, CornerRadius = 8, Margin = new Thickness(3, 3, 1.5, 3) };

            // Star rows split the height 0.8 to 0.2: in a 500-unit-tall grid the settings list
            // gets 400 and the button strip gets 100.
            var mainGrid = new Grid
            {
                HeightRequest = Width,

                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(.8, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(.2, GridUnitType.Star)}
                },

                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}
                }
            };

            var buttonGrid = new Grid
            {
                ColumnSpacing = 0,

                HeightRequest = Width,

                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)}
                },

                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}
                }
            };

            buttonGridFrame = new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BackgroundColor = Color.LightGray,
                Content = buttonGrid,
                CornerRadius = 8,
                HasShadow = false
            };

            buttonGrid.Children.Add(cancel, 0, 0);
            buttonGrid.Children.Add(save, 1, 0);

            save.Pressed += (object sender, EventArgs e) =>
            {
                // The returned task is not awaited, so OnBackgroundTapped fires as soon as the
                // update starts, not after it finishes.
                viewModel.UpdateScanScanConfigurationAsync();

                OnBackgroundTapped?.Invoke();
            };

            cancel.Pressed += (object sender, EventArgs e) =>
            {
                OnBackgroundTapped?.Invoke();
            };


            var layout = new StackLayout
            {
                Children =
                {
                    quickCell,
                    startCell,
                    stopCell,
                    averageCell
                }
            };

            // The scroll view keeps every row reachable when the 0.8 row is shorter than the
            // stacked cells.
            var scrollHolder = new ScrollView { Content = layout };

            mainGrid.Children.Add(scrollHolder, 0, 0);
            mainGrid.Children.Add(buttonGridFrame, 0, 1);

            Content = mainGrid;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Hides the buttons when the height is under 40% of the width. At width 400 the cutoff
            // is 160, so a height of 150 hides them and a height of 200 shows them.
            if (height < width / 2.5)
            {
                buttonGridFrame.IsVisible = false;
            }
            else
            {
                buttonGridFrame.IsVisible = true;
            }
        }
    }
}
