// Stand-in for CommunityToolkit.Maui (headless, see README): Expander shows its Header, and its Content only while expanded.
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Core
{
    public class ExpandedChangedEventArgs : EventArgs
    {
        public ExpandedChangedEventArgs(bool isExpanded) => IsExpanded = isExpanded;

        public bool IsExpanded { get; }
    }
}

namespace CommunityToolkit.Maui.Views
{
    public class Expander : ContentView
    {
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander),
            propertyChanged: (b, o, n) => ((Element)b).SwapChild((Element)o, (Element)n));
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Expander)b).ExpandedChanged?.Invoke(b, new ExpandedChangedEventArgs((bool)n)));

        public event EventHandler<ExpandedChangedEventArgs>? ExpandedChanged;

        public View? Header
        {
            get => (View?)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public void SendHeaderTapped()
        {
            if (IsEnabled)
                IsExpanded = !IsExpanded;
        }

        public override IEnumerable<Element> GetVisualChildren()
        {
            if (Header is not null)
                yield return Header;
            if (IsExpanded && Content is not null)
                yield return Content;
        }
    }
}
