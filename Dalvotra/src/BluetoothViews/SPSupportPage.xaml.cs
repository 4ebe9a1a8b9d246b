/*
 * Builds the support menu each time the page appears. It creates one settings-style table section
 * of labelled rows with icons loaded from embedded image resources, then sets a white, padded
 * frame holding that table as the page content.
 */
using Xamarin.Forms;
using Dalvotra.CustomViews.HeaderViews;
using Dalvotra.CustomViews.ViewCells;
using Dalvotra.CustomViews.Components;
using Xamarin.Essentials;

namespace Dalvotra.BluetoothViews
{
    public partial class SPSupportPage : WGStandardPage
    {
        TableView tableView;
        DefaultTableHeaderView headerView;

        public SPSupportPage() : base(true, "Support", true, "SLMPro")
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            InitView();
        }

        void InitView()
        {

            // RowHeight applies the same height of 70 to every row in the section.
            tableView = new TableView
            {
                RowHeight = 70,
                BackgroundColor = Color.White,
                Root = new TableRoot
                {
                    new TableSection
                    {
                        // FromResource looks up images by their embedded resource name, so each
                        // string must match the assembly's manifest resource name exactly,
                        // including the namespace prefix.
                        new LabelImageViewCell("Register Product", ImageSource.FromResource("Dalvotra.images.RegisteredProducts.png")),
                        new LabelImageViewCell("System Health", ImageSource.FromResource("Dalvotra.images.Diagnostics.png")),
                        new LabelImageViewCell("Product Manual", ImageSource.FromResource("Dalvotra.images.Manual.png")),
                        new LabelImageViewCell("FAQs", ImageSource.FromResource("Dalvotra.images.About.png")),
                        new LabelImageViewCell("Submit Help Request", ImageSource.FromResource("Dalvotra.images.Help.png")),
                        new LabelImageViewCell("1-800-555-0199", ImageSource.FromResource("Dalvotra.images.Phone.png")),
                        new LabelImageViewCell("help@support.example", ImageSource.FromResource("Dalvotra.images.Email.png")),
                    }
                },
                Intent = TableIntent.Settings
            };

            headerView = new DefaultTableHeaderView(
                title: "Dalvotra Support",
                image: ImageSource.FromResource("Dalvotra.images.AddAntennaButton.png")
            );

            Frame frame = new Frame
            {
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                CornerRadius = 5f,
                Content = tableView
            };

            Grid container = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    }
            };

            container.Children.Add(tableView, 0, 0);

            // This frame is what ends up as the page content; its 5-unit padding insets the table
            // from the page edges, and its zero corner radius keeps it square.
            Frame mainPageContainer = new Frame
            {
                HasShadow = false,
                BackgroundColor = Color.White,
                Padding = new Thickness(5),
                Margin = new Thickness(0, 0, 0, 0),
                CornerRadius = 0,
                Content = tableView
            };

            // Because InitView runs in OnAppearing, each visit replaces the previous content with
            // a freshly built table.
            containerView.Content = mainPageContainer;
        }

        /// <summary>
        /// Only forwards to the base implementation.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }
    }
}
