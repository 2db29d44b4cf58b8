// Stand-in for the ZXing.Net.Mobile.Forms package (not served here): the scanner page has an entry
// for the text the camera would read and a button that, while scanning, raises OnScanResult with
// a ZXing.Result of that text. ZXing.Result and BarcodeFormat come from the served ZXing.Net.
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool AutoRotate { get; set; }
        public List<BarcodeFormat> PossibleFormats { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerPage : ContentPage
    {
        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }
        public string DefaultOverlayTopText { get; set; }
        public string DefaultOverlayBottomText { get; set; }
        public bool DefaultOverlayShowFlashButton { get; set; }

        readonly Entry code = new Entry { Placeholder = "QR code text" };

        public ZXingScannerPage(ZXing.Mobile.MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            var read = new Button { Text = "Read" };
            read.Clicked += (s, e) =>
            {
                if (IsScanning)
                    OnScanResult?.Invoke(new Result(code.Text ?? "", null, null, BarcodeFormat.QR_CODE));
            };
            Content = new StackLayout { Children = { code, read } };
        }
    }
}
