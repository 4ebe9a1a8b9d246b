// Stand-in for the ZXing.Net.Mobile package (not served): only the members Dalvotra calls.
// The camera is a device: what it sees is the code text in DALVOTRA_CAMERA_CODE; unset or empty, it sees no code.
using System;
using System.Threading.Tasks;
using ZXing;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
    }

    public class MobileBarcodeScanner
    {
        public string TopText { get; set; }
        public string BottomText { get; set; }

        // Answers the code the camera sees, or null when it sees none (as a scan closed without a result).
        public Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            return Task.Run(() =>
            {
                var text = Environment.GetEnvironmentVariable("DALVOTRA_CAMERA_CODE");
                if (string.IsNullOrEmpty(text))
                    return (Result)null;
                return new Result(text, null, new ResultPoint[0], BarcodeFormat.QR_CODE);
            });
        }
    }
}
