// Stand-in for the ZXing.Net.Mobile.Forms package (not served): only the members Dalvotra calls.
using System;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    // A page holding one scanner view that scans while the page is on screen.
    public class ZXingScannerPage : ContentPage
    {
        readonly ZXingScannerView scannerView = new ZXingScannerView();

        public ZXingScannerPage()
        {
            Content = scannerView;
        }

        public event Action<Result> OnScanResult
        {
            add => scannerView.OnScanResult += value;
            remove => scannerView.OnScanResult -= value;
        }

        public bool IsAnalyzing
        {
            get => scannerView.IsAnalyzing;
            set => scannerView.IsAnalyzing = value;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            scannerView.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            scannerView.IsScanning = false;
            base.OnDisappearing();
        }
    }
}
