// Stand-in for the MAUI/toolkit/UraniumUI XmlnsDefinition attributes (headless, see README): xmlns -> CLR namespaces, shared with the XAML generator.
namespace Microsoft.Maui.Controls.Xaml
{
    internal static class XmlnsMap
    {
        public const string X = "http://schemas.microsoft.com/winfx/2009/xaml";

        public static string[] Namespaces(string xmlns)
        {
            switch (xmlns)
            {
                case "http://schemas.microsoft.com/dotnet/2021/maui":
                    return new[] { "Microsoft.Maui.Controls", "Microsoft.Maui.Controls.Shapes", "Microsoft.Maui", "Microsoft.Maui.Graphics" };
                case "http://schemas.microsoft.com/dotnet/2022/maui/toolkit":
                    return new[] { "CommunityToolkit.Maui.Views", "CommunityToolkit.Maui.Behaviors", "CommunityToolkit.Maui.Converters", "CommunityToolkit.Maui" };
                case "http://schemas.enisn-projects.io/dotnet/maui/uraniumui":
                    return new[] { "UraniumUI", "UraniumUI.Views", "UraniumUI.Layouts", "UraniumUI.Controls" };
                case "http://schemas.enisn-projects.io/dotnet/maui/uraniumui/material":
                    return new[] { "UraniumUI.Material.Controls", "UraniumUI.Material.Resources" };
            }
            // Only the namespace before the first semicolon is kept, and the assembly= part, which
            // MAUI uses to choose the assembly, is dropped.
            if (xmlns.StartsWith("clr-namespace:"))
            {
                var s = xmlns.Substring(14);
                var i = s.IndexOf(';');
                return new[] { i < 0 ? s : s.Substring(0, i) };
            }
            return new string[0];
        }
    }
}
