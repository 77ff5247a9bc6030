// Stand-in: ZXing.Net.Mobile (the camera scanner: the codes are the ones handed in on the device through DeviceSeam.Scan).
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing
{
    public enum BarcodeFormat
    {
        QR_CODE,
        CODE_128,
        EAN_13,
        EAN_8,
    }

    public class Result
    {
        public Result(string text, BarcodeFormat barcodeFormat)
        {
            Text = text;
            BarcodeFormat = barcodeFormat;
        }

        public string Text { get; }
        public BarcodeFormat BarcodeFormat { get; }
    }
}

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        /// <summary>The formats the scanner reads; empty reads all.</summary>
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        static readonly List<ZXingScannerView> scanning = new List<ZXingScannerView>();
        bool isScanning;

        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();

        /// <summary>The camera runs; the latest started view gets the codes.</summary>
        public bool IsScanning
        {
            get => isScanning;
            set
            {
                isScanning = value;
                lock (scanning)
                {
                    scanning.Remove(this);
                    if (value)
                        scanning.Add(this);
                }
            }
        }

        public bool IsAnalyzing { get; set; } = true;
        public bool HasTorch => false;
        public bool IsTorchOn { get; set; }

        internal static bool AnyScanning
        {
            get
            {
                lock (scanning)
                {
                    return scanning.Count > 0;
                }
            }
        }

        internal static bool Deliver(Result result)
        {
            ZXingScannerView view;
            lock (scanning)
            {
                view = scanning.FindLast(v => v.IsAnalyzing && v.Reads(result.BarcodeFormat));
            }
            if (view == null)
                return false;
            view.OnScanResult?.Invoke(result);
            return true;
        }

        bool Reads(BarcodeFormat format)
        {
            var formats = Options?.PossibleFormats;
            return formats == null || formats.Count == 0 || formats.Contains(format);
        }
    }

    public class ZXingDefaultOverlay : Grid
    {
        readonly Label top = new Label { VerticalOptions = LayoutOptions.Start, HorizontalTextAlignment = TextAlignment.Center };
        readonly Label bottom = new Label { VerticalOptions = LayoutOptions.End, HorizontalTextAlignment = TextAlignment.Center };
        readonly Button flash = new Button { Text = "Flash", IsVisible = false, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start };

        public ZXingDefaultOverlay()
        {
            flash.Clicked += (sender, e) => FlashButtonClicked?.Invoke(flash, e);
            Children.Add(top);
            Children.Add(bottom);
            Children.Add(flash);
        }

        public event EventHandler FlashButtonClicked;

        public string TopText { get => top.Text; set => top.Text = value; }
        public string BottomText { get => bottom.Text; set => bottom.Text = value; }
        public bool ShowFlashButton { get => flash.IsVisible; set => flash.IsVisible = value; }
    }

    /// <summary>A full-screen scanner that scans while it is shown.</summary>
    public class ZXingScannerPage : ContentPage
    {
        readonly ZXingScannerView scanner;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            scanner = new ZXingScannerView { Options = options ?? new MobileBarcodeScanningOptions() };
            var grid = new Grid();
            grid.Children.Add(scanner);
            grid.Children.Add(customOverlay ?? new ZXingDefaultOverlay());
            Content = grid;
        }

        public event ScanResultDelegate OnScanResult
        {
            add => scanner.OnScanResult += value;
            remove => scanner.OnScanResult -= value;
        }

        public bool IsScanning { get => scanner.IsScanning; set => scanner.IsScanning = value; }
        public bool IsAnalyzing { get => scanner.IsAnalyzing; set => scanner.IsAnalyzing = value; }
        public bool HasTorch => scanner.HasTorch;
        public bool IsTorchOn { get => scanner.IsTorchOn; set => scanner.IsTorchOn = value; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init()
        {
        }
    }
}
