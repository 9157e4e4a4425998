// Stand-in for Microsoft.Maui.Essentials (headless, see README): main thread, permissions, app info, launcher, storage, connectivity.
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.ApplicationModel
{
    /// <summary>
    /// Headless replacements for MAUI Essentials. Main-thread calls go through UiLoop, and app info
    /// comes from the entry assembly. Preferences and secure storage persist string maps as JSON
    /// under HeadlessDeviceState.DataDirectory. Connectivity follows HeadlessDeviceState.IsOnline.
    /// </summary>
    public static class MainThread
    {
        public static bool IsMainThread => UiLoop.IsUiThread;
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread) action();
            else UiLoop.Post(action);
        }
        public static Task InvokeOnMainThreadAsync(Action action) => InvokeOnMainThreadAsync(() => { action(); return (object)null; });
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            if (IsMainThread)
            {
                try { return Task.FromResult(func()); }
                catch (Exception ex) { return Task.FromException<T>(ex); }
            }
            return UiLoop.InvokeAsync(() => Task.FromResult(func()));
        }
        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => IsMainThread ? funcTask() : UiLoop.InvokeAsync(async () => { await funcTask(); return (object)null; });
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask) => IsMainThread ? funcTask() : UiLoop.InvokeAsync(funcTask);
        public static Task<SynchronizationContext> GetMainThreadSynchronizationContextAsync() => Task.FromResult(UiLoop.Context);
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted, Limited }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            /// <summary>
            /// Every check and request here completes with Granted and no prompt, and
            /// ShouldShowRationale is always false, whereas MAUI asks the platform and RequestAsync
            /// may show a system dialog.
            /// </summary>
            public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);
            public virtual Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
            public virtual bool ShouldShowRationale() => false;
        }
        public class Camera : BasePermission { }
        public class Flashlight : BasePermission { }
        public class StorageRead : BasePermission { }
        public class StorageWrite : BasePermission { }
        public class Vibrate : BasePermission { }
        public class NetworkState : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().CheckStatusAsync();
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().RequestAsync();
        public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new() => new TPermission().ShouldShowRationale();
    }

    public interface IAppInfo
    {
        string Name { get; }
        string PackageName { get; }
        string VersionString { get; }
        string BuildString { get; }
        Version Version { get; }
        AppTheme RequestedTheme { get; }
        void ShowSettingsUI();
    }

    public static class AppInfo
    {
        sealed class Impl : IAppInfo
        {
            public string Name => AppInfo.Name;
            public string PackageName => AppInfo.PackageName;
            public string VersionString => AppInfo.VersionString;
            public string BuildString => AppInfo.BuildString;
            public Version Version => AppInfo.Version;
            public AppTheme RequestedTheme => AppInfo.RequestedTheme;
            public void ShowSettingsUI() { }
        }
        public static IAppInfo Current { get; } = new Impl();
        static string Meta(string key) => Assembly.GetEntryAssembly()?.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == key)?.Value;
        /// <summary>
        /// Name, package name and versions come from the entry assembly and its metadata, with
        /// fixed fallbacks, instead of from the platform package as in MAUI.
        /// </summary>
        public static string Name => Assembly.GetEntryAssembly()?.GetName().Name;
        public static string PackageName => "com.companyname." + Name;
        public static string VersionString => Meta("ApplicationDisplayVersion") ?? "1.0";
        public static string BuildString => Meta("ApplicationVersion") ?? "1";
        public static Version Version => Version.TryParse(VersionString, out var v) ? v : new Version(1, 0);
        /// <summary>
        /// The theme is always Light and ShowSettingsUI does nothing here, while MAUI reports the
        /// system theme and opens the app's settings page.
        /// </summary>
        public static AppTheme RequestedTheme => AppTheme.Light;
        public static void ShowSettingsUI() { }
    }

    public class OpenFileRequest
    {
        public OpenFileRequest() { }
        public OpenFileRequest(string title, ReadOnlyFile file) { Title = title; File = file; }
        public string Title { get; set; }
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        static readonly List<string> _opened = new();
        internal static IReadOnlyList<string> Opened { get { lock (_opened) return _opened.ToList(); } }

        /// <summary>
        /// Nothing is launched: the target is only recorded in Opened and printed, and true is
        /// returned, as CanOpenAsync does for any URI, unlike MAUI, which hands these to the
        /// operating system.
        /// </summary>
        static Task<bool> Open(string what)
        {
            lock (_opened) _opened.Add(what);
            Console.WriteLine("[launcher] open " + what);
            return Task.FromResult(true);
        }
        public static Task<bool> CanOpenAsync(string uri) => Task.FromResult(true);
        public static Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
        public static Task<bool> OpenAsync(string uri) => Open(uri);
        public static Task<bool> OpenAsync(Uri uri) => Open(uri.ToString());
        public static Task<bool> OpenAsync(OpenFileRequest request) => Open(request.File?.FullPath);
        public static Task<bool> TryOpenAsync(string uri) => Open(uri);
        public static Task<bool> TryOpenAsync(Uri uri) => Open(uri.ToString());
    }
}

namespace Microsoft.Maui.Storage
{
    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath) => FullPath = fullPath;
        public ReadOnlyFile(string fullPath, string contentType) { FullPath = fullPath; ContentType = contentType; }
        public string FullPath { get; }
        public string ContentType { get; }
    }

    internal sealed class JsonStore
    {
        readonly string _file;
        Dictionary<string, string> _values;
        readonly object _gate = new();
        public JsonStore(string file) => _file = file;
        string Path => System.IO.Path.Combine(HeadlessDeviceState.DataDirectory, _file);

        Dictionary<string, string> Load()
        {
            if (_values != null) return _values;
            try { _values = File.Exists(Path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path)) : null; }
            catch (JsonException) { _values = null; }
            return _values ??= new Dictionary<string, string>();
        }

        void Save()
        {
            Directory.CreateDirectory(HeadlessDeviceState.DataDirectory);
            var tmp = Path + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(_values, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(tmp, Path, true);
        }

        public bool TryGet(string key, out string value) { lock (_gate) return Load().TryGetValue(key, out value); }
        public void Set(string key, string value) { lock (_gate) { Load()[key] = value; Save(); } }
        public bool Remove(string key) { lock (_gate) { var r = Load().Remove(key); if (r) Save(); return r; } }
        public void Clear() { lock (_gate) { Load().Clear(); Save(); } }
        public void Reset() { lock (_gate) _values = null; }
    }

    public static class Preferences
    {
        static readonly JsonStore _store = new("preferences.json");
        internal static void ResetCache() => _store.Reset();

        public static bool ContainsKey(string key) => _store.TryGet(key, out _);
        public static void Remove(string key) => _store.Remove(key);
        public static void Clear() => _store.Clear();

        /// <summary>
        /// Any type that Convert.ChangeType can produce from the stored string is accepted here,
        /// with the default on a failed conversion, whereas MAUI throws NotSupportedException for
        /// types outside its fixed set.
        /// </summary>
        public static T Get<T>(string key, T defaultValue)
        {
            if (!_store.TryGet(key, out var raw) || raw == null) return defaultValue;
            try
            {
                var t = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (t == typeof(string)) return (T)(object)raw;
                if (t == typeof(DateTime)) return (T)(object)DateTime.Parse(raw, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);
                return (T)Convert.ChangeType(raw, t, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException) { return defaultValue; }
        }

        public static void Set<T>(string key, T value)
        {
            if (value == null) { _store.Remove(key); return; }
            var raw = value is DateTime dt ? dt.ToString("O") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            _store.Set(key, raw);
        }
    }

    public interface ISecureStorage
    {
        Task<string> GetAsync(string key);
        Task SetAsync(string key, string value);
        bool Remove(string key);
        void RemoveAll();
    }

    public static class SecureStorage
    {
        sealed class Impl : ISecureStorage
        {
            /// <summary>
            /// Values go as plain text into securestorage.json, while MAUI encrypts them with the
            /// platform key store.
            /// </summary>
            public readonly JsonStore Store = new("securestorage.json");
            public Task<string> GetAsync(string key) => Task.FromResult(Store.TryGet(key, out var v) ? v : null);
            public Task SetAsync(string key, string value)
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                Store.Set(key, value);
                return Task.CompletedTask;
            }
            public bool Remove(string key) => Store.Remove(key);
            public void RemoveAll() => Store.Clear();
        }

        static readonly Impl _impl = new();
        internal static void ResetCache() => _impl.Store.Reset();
        public static ISecureStorage Default => _impl;
        public static Task<string> GetAsync(string key) => _impl.GetAsync(key);
        public static Task SetAsync(string key, string value) => _impl.SetAsync(key, value);
        public static bool Remove(string key) => _impl.Remove(key);
        public static void RemoveAll() => _impl.RemoveAll();
    }

    public static class FileSystem
    {
        static string Dir(string name)
        {
            var d = Path.Combine(HeadlessDeviceState.DataDirectory, name);
            Directory.CreateDirectory(d);
            return d;
        }
        public static string AppDataDirectory => Dir("data");
        public static string CacheDirectory => Dir("cache");

        static string PackagePath(string filename)
        {
            var baseDir = AppContext.BaseDirectory;
            foreach (var candidate in new[] { Path.Combine(baseDir, filename), Path.Combine(baseDir, "Resources", "Raw", filename) })
                if (File.Exists(candidate)) return candidate;
            return null;
        }
        public static Task<Stream> OpenAppPackageFileAsync(string filename) =>
            PackagePath(filename) is { } p ? Task.FromResult<Stream>(File.OpenRead(p)) : Task.FromException<Stream>(new FileNotFoundException(filename));
        public static Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(PackagePath(filename) != null);
    }
}

namespace Microsoft.Maui.Networking
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }
    public enum ConnectionProfile { Unknown, Bluetooth, Cellular, Ethernet, WiFi }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles) { NetworkAccess = access; ConnectionProfiles = connectionProfiles; }
        public NetworkAccess NetworkAccess { get; }
        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }

    public interface IConnectivity
    {
        NetworkAccess NetworkAccess { get; }
        IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }

    public static class Connectivity
    {
        sealed class Impl : IConnectivity
        {
            /// <summary>
            /// Only Internet with a WiFi profile or None with no profile is reported, and the event
            /// fires only through RaiseChanged, while MAUI reads the real network.
            /// </summary>
            public NetworkAccess NetworkAccess => HeadlessDeviceState.IsOnline ? NetworkAccess.Internet : NetworkAccess.None;
            public IEnumerable<ConnectionProfile> ConnectionProfiles => HeadlessDeviceState.IsOnline ? new[] { ConnectionProfile.WiFi } : Array.Empty<ConnectionProfile>();
            public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
            public void Raise() => ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));
        }

        static readonly Impl _impl = new();
        public static IConnectivity Current => _impl;
        public static NetworkAccess NetworkAccess => _impl.NetworkAccess;
        public static IEnumerable<ConnectionProfile> ConnectionProfiles => _impl.ConnectionProfiles;
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add => _impl.ConnectivityChanged += value;
            remove => _impl.ConnectivityChanged -= value;
        }
        internal static void RaiseChanged()
        {
            if (UiLoop.IsRunning && !UiLoop.IsUiThread) UiLoop.Post(_impl.Raise);
            else _impl.Raise();
        }
    }
}
