// Stand-in for CameraScanner.Maui (headless, see README): a camera that detects what the device's scan command hands it.
namespace CameraScanner.Maui
{
    [Flags]
    public enum BarcodeFormats
    {
        Ean13 = 1,
        DataMatrix = 2,
        QRCode = 4
    }

    public class BarcodeResult
    {
        public string DisplayValue { get; set; }
        public string RawValue { get; set; }
        public BarcodeFormats BarcodeFormat { get; set; }
    }

    public class OnDetectionFinishedEventArg : EventArgs
    {
        public BarcodeResult[] BarcodeResults { get; set; }
    }

    public class CameraView : View
    {
        public static readonly BindableProperty CameraEnabledProperty = BindableProperty.Create(nameof(CameraEnabled), typeof(bool), typeof(CameraView), true);
        public static readonly BindableProperty TorchOnProperty = BindableProperty.Create(nameof(TorchOn), typeof(bool), typeof(CameraView), false);

        public event EventHandler<OnDetectionFinishedEventArg> OnDetectionFinished;

        public bool CameraEnabled
        {
            get => (bool)GetValue(CameraEnabledProperty);
            set => SetValue(CameraEnabledProperty, value);
        }

        public bool TorchOn
        {
            get => (bool)GetValue(TorchOnProperty);
            set => SetValue(TorchOnProperty, value);
        }

        public bool AimMode { get; set; }
        public bool TapToFocusEnabled { get; set; }
        public bool VibrationOnDetected { get; set; }

        public void SendDetectionFinished(params BarcodeResult[] results) =>
            OnDetectionFinished?.Invoke(this, new OnDetectionFinishedEventArg { BarcodeResults = results });
    }
}
