// Stand-in for the Syncfusion.SfPullToRefresh.XForms package (not served): only the members Dalvotra calls.
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace Syncfusion.SfPullToRefresh.XForms
{
    // Raised while the content is pulled down; setting Cancel stops the pull from starting a refresh.
    public class PullingEventArgs : CancelEventArgs
    {
    }

    // Shows PullableContent. A pull is a downward pan on it: released at least PullingThreshold down, while no
    // refresh is running, it raises Pulling and, unless cancelled, sets IsRefreshing and raises Refreshing.
    // IsRefreshing says whether the refresh indicator is shown; the app clears it when done.
    public class SfPullToRefresh : ContentView
    {
        static readonly BindableProperty PullableContentProperty = BindableProperty.Create(nameof(PullableContent),
            typeof(View), typeof(SfPullToRefresh), null, propertyChanged: (b, o, n) => ((SfPullToRefresh)b).Content = (View)n);
        static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(SfPullToRefresh), false);
        static readonly BindableProperty PullingThresholdProperty = BindableProperty.Create(nameof(PullingThreshold), typeof(double), typeof(SfPullToRefresh), 0d);
        /// <summary>
        /// This stub only stores these indicator settings and draws no refresh indicator, unlike
        /// Syncfusion, which shows a progress indicator placed, sized and coloured by them.
        /// </summary>
        static readonly BindableProperty RefreshContentHeightProperty = BindableProperty.Create(nameof(RefreshContentHeight), typeof(double), typeof(SfPullToRefresh), 0d);
        static readonly BindableProperty RefreshContentThresholdProperty = BindableProperty.Create(nameof(RefreshContentThreshold), typeof(double), typeof(SfPullToRefresh), 0d);
        static readonly BindableProperty RefreshContentWidthProperty = BindableProperty.Create(nameof(RefreshContentWidth), typeof(double), typeof(SfPullToRefresh), 0d);
        static readonly BindableProperty ProgressStrokeColorProperty = BindableProperty.Create(nameof(ProgressStrokeColor), typeof(Color), typeof(SfPullToRefresh), Color.Default);

        double pulledDown;

        public SfPullToRefresh()
        {
            var pan = new PanGestureRecognizer();
            pan.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(pan);
        }

        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (e.StatusType == GestureStatus.Running)
            {
                pulledDown = e.TotalY;
                return;
            }
            var distance = pulledDown;
            pulledDown = 0;
            if (e.StatusType != GestureStatus.Completed || distance <= 0 || distance < PullingThreshold || IsRefreshing)
                return;
            // This stub raises Pulling only once, when a long enough pan is released, rather than
            // repeatedly while the pull runs as in Syncfusion; its args carry only Cancel.
            var args = new PullingEventArgs();
            Pulling?.Invoke(this, args);
            if (args.Cancel)
                return;
            IsRefreshing = true;
            Refreshing?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<PullingEventArgs> Pulling;
        public event EventHandler Refreshing;

        public View PullableContent { get => (View)GetValue(PullableContentProperty); set => SetValue(PullableContentProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public double PullingThreshold { get => (double)GetValue(PullingThresholdProperty); set => SetValue(PullingThresholdProperty, value); }
        public double RefreshContentHeight { get => (double)GetValue(RefreshContentHeightProperty); set => SetValue(RefreshContentHeightProperty, value); }
        public double RefreshContentThreshold { get => (double)GetValue(RefreshContentThresholdProperty); set => SetValue(RefreshContentThresholdProperty, value); }
        public double RefreshContentWidth { get => (double)GetValue(RefreshContentWidthProperty); set => SetValue(RefreshContentWidthProperty, value); }
        public Color ProgressStrokeColor { get => (Color)GetValue(ProgressStrokeColorProperty); set => SetValue(ProgressStrokeColorProperty, value); }
    }
}
