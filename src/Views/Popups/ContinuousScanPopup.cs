/*
 * A popup that scans barcodes one after another. Each detection turns the camera off, passes the
 * first barcode to OnBarcodeScanned, shows the returned name and progress, and turns the camera
 * back on after half a second. _isProcessing drops detections while one is being handled, and
 * _isClosed keeps the camera off once the popup has closed. The camera starts shortly after the
 * popup opens, and closing turns off both camera and torch.
 */
using CameraScanner.Maui;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;

namespace galnotix.Views.Popups
{
    public partial class ContinuousScanPopup : Popup
    {
        private bool _isProcessing = false;
        private bool _isClosed = false;

        /// <summary>
        /// Вызывается при каждом сканировании штрихкода.
        /// Возвращает (названиеТовара, счётчик) или null если штрихкод не найден.
        /// </summary>
        public Func<BarcodeResult, Task<(string NameTovar, string Progress)?>>? OnBarcodeScanned { get; set; }

        public ContinuousScanPopup()
        {
            InitializeComponent();
        }

        private async void camera_OnDetectionFinished(object? sender, OnDetectionFinishedEventArg e)
        {
            // Detections that arrive while an earlier barcode is being handled are ignored, so the
            // callback runs for one barcode at a time.
            if (_isProcessing)
                return;

            if (e is not null && e.BarcodeResults is not null)
            {
                // Only the first result of a detection is used; any others in the same detection
                // are dropped.
                var barcode = e.BarcodeResults.FirstOrDefault();
                if (barcode is not null)
                {
                    _isProcessing = true;
                    MainThread.BeginInvokeOnMainThread(() => camera.CameraEnabled = false);

                    if (OnBarcodeScanned is not null)
                    {
                        var info = await OnBarcodeScanned(barcode);

                        // A null result leaves the info panel showing the previous product.
                        if (info is not null)
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                InfoPanel.IsVisible = true;
                                ProductNameLabel.Text = info.Value.NameTovar;
                                ProgressLabel.Text = info.Value.Progress;
                            });
                        }
                    }

                    await Task.Delay(500);
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // If the popup closed during the callback or the delay, the camera stays
                        // off instead of restarting.
                        camera.CameraEnabled = !_isClosed;
                        _isProcessing = false;
                    });
                }
            }
        }

        private async void DoneButton_Clicked(object? sender, EventArgs e)
        {
            camera.TorchOn = false;
            camera.CameraEnabled = false;
            await CloseAsync();
        }

        private void torch_Clicked(object? sender, EventArgs e)
        {
            camera.TorchOn = camera.TorchOn == false ? true : false;
        }

        private async void Popup_Opened(object? sender, PopupOpenedEventArgs e)
        {
            await Task.Delay(150);
            MainThread.BeginInvokeOnMainThread(() => camera.CameraEnabled = true);
        }

        private void Popup_Closed(object? sender, PopupClosedEventArgs e)
        {
            // This lets a scan still in progress see that the popup has closed, so it does not
            // turn the camera back on.
            _isClosed = true;
            camera.TorchOn = false;
            camera.CameraEnabled = false;
        }
    }
}
