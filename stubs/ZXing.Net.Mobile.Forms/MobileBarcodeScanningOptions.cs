// Stand-in for the ZXing.Net.Mobile package (not served): only what this app's code names.
namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool TryHarder { get; set; }
    }
}
