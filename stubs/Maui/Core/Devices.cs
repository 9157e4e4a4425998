// Stand-in for Microsoft.Maui.Devices (headless, see README): the headless phone's state, display and device info.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.Devices
{
    public enum DisplayOrientation { Unknown, Portrait, Landscape }
    public enum DisplayRotation { Unknown, Rotation0, Rotation90, Rotation180, Rotation270 }

    public static class HeadlessDeviceState
    {
        static string _dataDirectory;
        static bool _isOnline = true;

        public static string DataDirectory
        {
            get => _dataDirectory ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".galnotix-device");
            set { _dataDirectory = value; Preferences.ResetCache(); SecureStorage.ResetCache(); }
        }

        public static DisplayOrientation Orientation { get; private set; } = DisplayOrientation.Portrait;

        public static void SetOrientation(DisplayOrientation orientation)
        {
            if (UiLoop.IsRunning && !UiLoop.IsUiThread) { UiLoop.Invoke(() => SetOrientation(orientation)); return; }
            if (Orientation == orientation) return;
            Orientation = orientation;
            DeviceDisplay.RaiseChanged();
            VisualStateManager.ReevaluateAll();
        }

        public static bool IsOnline
        {
            get => _isOnline;
            set
            {
                if (_isOnline == value) return;
                _isOnline = value;
                Connectivity.RaiseChanged();
            }
        }

        public static IReadOnlyList<string> OpenedUris => Launcher.Opened;

        public static void Reset()
        {
            Preferences.ResetCache();
            SecureStorage.ResetCache();
            Overlays.Reset();
        }
    }

    public readonly struct DisplayInfo : IEquatable<DisplayInfo>
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation, DisplayRotation rotation, float rate = 60)
        {
            Width = width; Height = height; Density = density; Orientation = orientation; Rotation = rotation; RefreshRate = rate;
        }
        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
        public DisplayOrientation Orientation { get; }
        public DisplayRotation Rotation { get; }
        public float RefreshRate { get; }
        public bool Equals(DisplayInfo o) => Width == o.Width && Height == o.Height && Density == o.Density && Orientation == o.Orientation && Rotation == o.Rotation;
        public override bool Equals(object obj) => obj is DisplayInfo d && Equals(d);
        public override int GetHashCode() => HashCode.Combine(Width, Height, Density, Orientation, Rotation);
    }

    public class DisplayInfoChangedEventArgs : EventArgs
    {
        public DisplayInfoChangedEventArgs(DisplayInfo displayInfo) => DisplayInfo = displayInfo;
        public DisplayInfo DisplayInfo { get; }
    }

    public interface IDeviceDisplay
    {
        bool KeepScreenOn { get; set; }
        DisplayInfo MainDisplayInfo { get; }
        event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;
    }

    public static class DeviceDisplay
    {
        sealed class Impl : IDeviceDisplay
        {
            /// <summary>
            /// Only stores the flag here; in MAUI, setting it keeps the device screen from turning
            /// off.
            /// </summary>
            public bool KeepScreenOn { get; set; }
            /// <summary>
            /// A fixed 1080 by 2340 display at density 2.75, with width and height swapped in
            /// landscape, where MAUI reports the real screen's size, density and rotation.
            /// </summary>
            public DisplayInfo MainDisplayInfo => HeadlessDeviceState.Orientation == DisplayOrientation.Landscape
                ? new DisplayInfo(2340, 1080, 2.75, DisplayOrientation.Landscape, DisplayRotation.Rotation90)
                : new DisplayInfo(1080, 2340, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
            public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;
            public void Raise() => MainDisplayInfoChanged?.Invoke(null, new DisplayInfoChangedEventArgs(MainDisplayInfo));
        }

        static readonly Impl _impl = new();
        public static IDeviceDisplay Current => _impl;
        public static bool KeepScreenOn { get => _impl.KeepScreenOn; set => _impl.KeepScreenOn = value; }
        public static DisplayInfo MainDisplayInfo => _impl.MainDisplayInfo;
        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged
        {
            add => _impl.MainDisplayInfoChanged += value;
            remove => _impl.MainDisplayInfoChanged -= value;
        }
        internal static void RaiseChanged() => _impl.Raise();
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string _name;
        DevicePlatform(string name) => _name = name;
        public static DevicePlatform Android { get; } = new("Android");
        public static DevicePlatform iOS { get; } = new("iOS");
        public static DevicePlatform WinUI { get; } = new("WinUI");
        public static DevicePlatform MacCatalyst { get; } = new("MacCatalyst");
        public static DevicePlatform Unknown { get; } = new("Unknown");
        public bool Equals(DevicePlatform o) => _name == o._name;
        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public static bool operator ==(DevicePlatform a, DevicePlatform b) => a.Equals(b);
        public static bool operator !=(DevicePlatform a, DevicePlatform b) => !a.Equals(b);
        public override string ToString() => _name;
    }

    public enum DeviceType { Unknown, Physical, Virtual }

    public static class DeviceInfo
    {
        /// <summary>
        /// Every value here is fixed and describes a virtual Android 14 device, where MAUI reads
        /// these from the device the app runs on.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static string Model => "Headless";
        public static string Manufacturer => "galnotix";
        public static string Name => "headless";
        public static string VersionString => "14";
        public static Version Version => new Version(14, 0);
        public static DeviceType DeviceType => DeviceType.Virtual;
    }
}
