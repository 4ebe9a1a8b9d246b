// Stand-in for the ZXing.Net.Mobile.Forms package (not served): only the members Dalvotra calls.
// The camera is the one of ZXing.Mobile.MobileBarcodeScanner (the code in DALVOTRA_CAMERA_CODE, or none).
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    // A camera view. Each time it starts looking (IsScanning and IsAnalyzing both become true), the code the
    // camera sees is reported once through OnScanResult, from a background thread, as soon as someone listens
    // and the view is on a page, and while it is still looking.
    public class ZXingScannerView : View
    {
        static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool),
            typeof(ZXingScannerView), false, propertyChanged: (b, o, n) => ((ZXingScannerView)b).LookingChanged());
        static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(nameof(IsAnalyzing), typeof(bool),
            typeof(ZXingScannerView), true, propertyChanged: (b, o, n) => ((ZXingScannerView)b).LookingChanged());
        static readonly BindableProperty IsTorchOnProperty = BindableProperty.Create(nameof(IsTorchOn), typeof(bool),
            typeof(ZXingScannerView), false);

        readonly object gate = new object();
        Action<Result> onScanResult;
        bool looking;
        bool pending;
        bool placed;

        bool OnAPage()
        {
            for (var e = Parent; e != null; e = e.Parent)
                if (e is Page)
                    return true;
            return false;
        }

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        public bool IsTorchOn
        {
            get => (bool)GetValue(IsTorchOnProperty);
            set => SetValue(IsTorchOnProperty, value);
        }

        // The stand-in camera has no torch.
        public bool HasTorch => false;

        public event Action<Result> OnScanResult
        {
            add { lock (gate) onScanResult += value; Look(); }
            remove { lock (gate) onScanResult -= value; }
        }

        void LookingChanged()
        {
            bool start;
            lock (gate)
            {
                bool now = IsScanning && IsAnalyzing;
                start = now && !looking;
                looking = now;
                pending = now && (pending || start);
            }
            if (start)
                Look();
        }

        void Look()
        {
            Task.Run(async () =>
            {
                var result = await new MobileBarcodeScanner().Scan(new MobileBarcodeScanningOptions());
                if (result == null)
                    return;
                // The camera shows through the view once the view is on a page, and a view taken off its page
                // (its camera released) sees nothing more. The page is as the main thread has left it.
                while (!await Device.InvokeOnMainThreadAsync(OnAPage))
                {
                    lock (gate)
                        if (placed || !pending || !looking)
                            return;
                    await Task.Delay(250);
                }
                placed = true;
                Action<Result> handlers;
                lock (gate)
                {
                    if (!pending || !looking || onScanResult == null)
                        return;
                    pending = false;
                    handlers = onScanResult;
                }
                handlers(result);
            });
        }
    }
}
