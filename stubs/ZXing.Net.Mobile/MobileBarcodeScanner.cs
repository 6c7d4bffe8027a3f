// Stand-in for ZXing.Net.Mobile's MobileBarcodeScanner: Scan opens the device's scanner screen (with the
// custom overlay when one is used) and ends with the code the camera reads there, or null when cancelled.
using System.Threading.Tasks;
using Android.App;
using Android.Views;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        public static void Initialize(Application app) { }

        public bool UseCustomOverlay { get; set; }

        public View CustomOverlay { get; set; }

        public async Task<Result> Scan()
        {
            string text = await StandIn.Device.Current.Scan(UseCustomOverlay ? CustomOverlay : null);
            return text == null ? null : new Result(text, null, null, BarcodeFormat.QR_CODE);
        }
    }
}
