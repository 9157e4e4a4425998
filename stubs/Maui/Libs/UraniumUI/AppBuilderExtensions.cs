// Stand-in for UraniumUI (headless, see README): the builder calls; nothing to register headless.
using Microsoft.Maui.Hosting;

namespace UraniumUI
{
    public static class MauiAppBuilderExtensions
    {
        public static MauiAppBuilder UseUraniumUI(this MauiAppBuilder builder) => builder;
        public static MauiAppBuilder UseUraniumUIMaterial(this MauiAppBuilder builder) => builder;
    }
}
