// Stand-in for UraniumUI.Material (headless, see README): StyleResource (the Material styles; nothing to draw headless) and the icon glyphs.
namespace UraniumUI.Material.Resources
{
    public class StyleResource : ResourceDictionary
    {
        public ResourceDictionary ColorsOverride { get; set; }
        public ResourceDictionary BasedOn { get; set; }
    }
}

namespace UraniumUI.Icons.MaterialSymbols
{
    public static class MaterialSharp
    {
        public const string Inventory_2 = "\ue1a1";
    }

    public static class MaterialRounded
    {
        public const string Flash_off = "\ue3e6";
    }
}
