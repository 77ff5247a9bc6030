/*
 * Shows a full-screen camera scanner with the default overlay drawn on top of it. When a code is
 * read, analysis stops, the decoded text appears in an alert, and the page pops itself off the
 * navigation stack. The camera runs only while the page is visible: scanning starts in OnAppearing
 * and stops in OnDisappearing.
 */
using System;
using Belralio.Resources;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace Belralio.View
{
    public class BarcodeScanPage : ContentPage
    {

        private readonly ZXingScannerView _zxing;
        public BarcodeScanPage()
        {
            _zxing = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            // The handler dispatches to the main thread before showing the alert and navigating,
            // since both are UI operations.
            _zxing.OnScanResult += (result) => Device.BeginInvokeOnMainThread(async () =>
            {
                // Analysis is turned off before the alert so that further reads do not queue more
                // alerts and pops while this one is open.
                _zxing.IsAnalyzing = false;
                await DisplayAlert(BelralioResources.BarcodeFound, result.Text , BelralioResources.Done);
                await Navigation.PopAsync();
            });
           

            // The flash button is shown only when the device reports a torch, and each click flips
            // the torch state.
            var overlay = new ZXingDefaultOverlay
            {
                TopText = BelralioResources.PhoneToBarcode,
                BottomText = BelralioResources.ScanningWillBeDoneAutomatically,
                ShowFlashButton = _zxing.HasTorch,
            };
            overlay.FlashButtonClicked += (sender, e) =>
            {
                _zxing.IsTorchOn = !_zxing.IsTorchOn;
            };
            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            // Both children share the single grid cell, and the overlay is added second so it is
            // drawn above the camera view.
            grid.Children.Add(_zxing);
            grid.Children.Add(overlay);

            Content = grid;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _zxing.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            _zxing.IsScanning = false;
            base.OnDisappearing();
        }


    }
}
