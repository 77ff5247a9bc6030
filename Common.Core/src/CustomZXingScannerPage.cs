/*
 * A ZXing scanner page that also keeps a set of scanned QR texts, which starts empty and ignores
 * duplicates.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace Common.Core
{
    public class CustomZXingScannerPage : ZXingScannerPage
	{
        public HashSet<string> ScannedQr { get; set; }
        public CustomZXingScannerPage(MobileBarcodeScanningOptions options = null, Xamarin.Forms.View customOverlay = null) 
            : base(options, customOverlay)
        {
            ScannedQr = new HashSet<string>();
        }
    }
}
