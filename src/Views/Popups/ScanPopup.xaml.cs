/*
 * Shows a camera barcode scanner in a popup and closes it with the first barcode detected, or with
 * a null result when the button is pressed. The camera is enabled shortly after the popup opens.
 * The detection handler takes one result, flags it so later detection events are ignored, and
 * closes the popup on the main thread after a short pause. Each close path and the Closed handler
 * switch off the torch and the camera.
 */
using CameraScanner.Maui;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace galnotix.Views.Popups
{
    public partial class ScanPopup : Popup
    {
        /// <summary>
        /// Set once a barcode is accepted and never reset, so detection events that keep arriving
        /// before the popup closes return early.
        /// </summary>
        private bool _isDetected = false;

        public ScanPopup()
        {
            InitializeComponent();
        }

        private async void camera_OnDetectionFinished(object sender, CameraScanner.Maui.OnDetectionFinishedEventArg e)
        {
            if (_isDetected) return;

            if (e != null && e.BarcodeResults != null)
            {
                // Only the first result in a batch is used; an empty list gives null, which leaves
                // the scanner running for the next event.
                BarcodeResult scannedResult = e.BarcodeResults.FirstOrDefault();

                if (scannedResult != null)
                {
                    _isDetected = true;

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                    });

                    await Task.Delay(300);

                    // Torch and camera are switched off on the UI thread before CloseAsync hands
                    // the scanned barcode back as the popup result.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        camera.TorchOn = false;
                        camera.CameraEnabled = false;

                        try
                        {
                             await CloseAsync(scannedResult, CancellationToken.None);
                        }
                        catch 
                        { 

                        }
                    });
                }
            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            camera.TorchOn = false;
            camera.CameraEnabled = false;
            // A null result lets the caller tell a cancel apart from a scan.
            await CloseAsync(result: null, CancellationToken.None);
        }

        private void torch_Clicked(object sender, EventArgs e)
        {
            camera.TorchOn = !camera.TorchOn;
        }

        private async void Popup_Opened(object sender, PopupOpenedEventArgs e)
        {
            // The camera starts only 150 ms after the Opened event, not in the constructor.
            await Task.Delay(150);

            MainThread.BeginInvokeOnMainThread(() =>
            {
                camera.CameraEnabled = true;
            });
        }


        private void Popup_Closed(object sender, PopupClosedEventArgs e)
        {
            camera.TorchOn = false;
            camera.CameraEnabled = false;
        }
    }
}
