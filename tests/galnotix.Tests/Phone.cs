using galnotix.Backend;
using galnotix.Models;
using Microsoft.Maui.Headless;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace galnotix.Tests;

// One phone (the app on the headless device) against a fresh backend stand-in; the app's state is static, so tests run one at a time.
public sealed class Phone : IDisposable
{
    /// <summary>
    /// Each area accepts only its own QR; StorageTests opens the places area with InventoryQr to
    /// get the refusal.
    /// </summary>
    public const string InventoryQr = "911|inv-7f3a9c2e|501", StorageQr = "269|sto-4b8d1e6a|1", InvoicesQr = "440|apn-2c9e5f1b|401,402";

    public BackendServer Server { get; }
    public HeadlessDevice Device { get; private set; }
    readonly string _dir = Directory.CreateTempSubdirectory("galnotix-test").FullName;

    public Phone(bool newerUpdate = false)
    {
        Server = BackendServer.Start(0);
        // Unless a newer update is wanted, the server's version code drops to 1, so the startup
        // check offers nothing. CheckForUpdatesSaysNoneWhenNotNewer relies on this.
        if (!newerUpdate) Server.Data.Update.VersionCode = 1;
        // These are set before Restart so the app, when it starts, talks to this test's server.
        Environment.SetEnvironmentVariable("GALNOTIX_API_BASE_ADDRESS", Server.BaseAddress);
        Environment.SetEnvironmentVariable("GALNOTIX_UPDATE_URL", Server.BaseAddress + "updates/weldavo.json");
        Environment.SetEnvironmentVariable("GALNOTIX_P2P_BROADCAST_ADDRESS", "127.0.0.1");
        Microsoft.Maui.Devices.HeadlessDeviceState.SetOrientation(Microsoft.Maui.Devices.DisplayOrientation.Portrait); // a new phone: upright and online
        Microsoft.Maui.Devices.HeadlessDeviceState.IsOnline = true;
        Restart();
    }

    // A new run of the app on the same phone: in-memory state is gone, the phone's files stay.
    public void Restart()
    {
        // Device is still null on the first call, from the constructor.
        Device?.Quit();
        // The token is static app state and outlives Quit, so it is cleared here; otherwise a new
        // run would start logged in without a remembered login.
        StaticAppData.SetApiToken(null);
        Device = HeadlessDevice.Start(MauiProgram.CreateMauiApp, _dir);
    }

    public string Screen => Device.Screen();

    // The screen once it shows the text (or, gone: no longer shows it), or as it is after a few seconds (answers arrive in the background).
    public string Shows(string text, bool gone = false)
    {
        var screen = Screen;
        // Polls every 100 ms for at most 10 seconds. On timeout it returns the last screen without
        // failing, so callers must check the text themselves.
        for (var until = DateTime.UtcNow.AddSeconds(10); screen.Contains(text) == gone && DateTime.UtcNow < until; screen = Screen) Thread.Sleep(100);
        return screen;
    }

    // The same, and the test fails if that does not come.
    public string Sees(string text, bool gone = false)
    {
        var screen = Shows(text, gone);
        Xunit.Assert.True(screen.Contains(text) != gone, $"the screen {(gone ? "still shows" : "does not show")} \"{text}\":\n{screen}");
        return screen;
    }

    public string Login(string login = "1001", string password = "demo", bool remember = false)
    {
        Device.Tap("☰");
        Device.Tap("Авторизация");
        Device.Type("Логин", login);
        Device.Type("Пароль", password);
        if (remember) Device.Toggle("Запомнить");
        return Device.Tap("Авторизоваться");
    }

    // Opens a scan area from its tile and scans the area's QR.
    public string Open(string tile, string qr)
    {
        Device.Tap(tile);
        return Device.Scan("qr", qr);
    }

    public void Dispose()
    {
        Device?.Quit();
        Server.Dispose();
        // A temp directory that cannot be removed must not fail the test.
        try { Directory.Delete(_dir, true); } catch (IOException) { }
    }
}
