/*
 * Opens the ZXing camera scanner with custom prompt text and returns the scanned code's text. Any
 * exception, including reading Text from a null result, returns the string "backed out" instead.
 */
using System;
using System.Threading.Tasks;
using ZXing.Mobile;

[assembly: Xamarin.Forms.Dependency(typeof(Dalvotra.Droid.QrScanner_Android))]
namespace Dalvotra.Droid
{
    public class QrScanner_Android : IQrScanningService
    {
        public async Task<string> ScanAsync()
        {
            var optionsDefault = new MobileBarcodeScanningOptions();

            try
            {
                var scanner = new MobileBarcodeScanner();
                scanner.TopText = "Scan the Dalvotra Code";
                scanner.BottomText = "Find code on your manual";

                var scanResult = await scanner.Scan(optionsDefault);

                return scanResult.Text;

            }
            catch
            {
                return "backed out";
            }


        }
    }
}
