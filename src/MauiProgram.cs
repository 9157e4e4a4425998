/*
 * Builds the app with App as its root, the Community Toolkit, UraniumUI with its Material styles,
 * and MaterialSymbolsSharp.ttf under the font alias MaterialSharp; the headless Program uses
 * CreateMauiApp as its app factory.
 */
using CommunityToolkit.Maui;
using Microsoft.Maui.Hosting;
using UraniumUI;

namespace galnotix;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .UseUraniumUI()
            .UseUraniumUIMaterial()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("MaterialSymbolsSharp.ttf", "MaterialSharp");
            });

        return builder.Build();
    }
}
