/*
 * Headless entry point: hands MauiProgram.CreateMauiApp to HeadlessDevice.RunConsole.
 */
using Microsoft.Maui.Headless;

namespace galnotix;

public static class Program
{
    public static void Main() => HeadlessDevice.RunConsole(MauiProgram.CreateMauiApp);
}
