// Stand-in for InputKit (headless, see README): CheckBox (base of the UraniumUI one), RadioButton and RadioButtonGroupView.
namespace InputKit.Shared.Controls
{
    /// <summary>
    /// This stub has no tap handling, so IsChecked changes only when it is set. InputKit's CheckBox
    /// toggles when tapped.
    /// </summary>
    public class CheckBox : View
    {
        public enum CheckType { Regular, Box }

        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CheckBox)b).CheckChanged?.Invoke(b, EventArgs.Empty));
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(CheckBox));

        public event EventHandler CheckChanged;

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public CheckType Type { get; set; }
        public bool IsDisabled { get; set; }
    }
}

namespace InputKit.Shared.Controls
{
    public class RadioButton : HorizontalStackLayout
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(RadioButton), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => { if ((bool)n && ((Element)b).Parent is RadioButtonGroupView group) group.Select((RadioButton)b); });
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(RadioButton),
            propertyChanged: (b, o, n) => ((RadioButton)b)._label.Text = (string)n);

        readonly Label _label = new();

        public RadioButton()
        {
            Children.Add(_label);
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => { if (IsEnabled) IsChecked = true; };
            GestureRecognizers.Add(tap);
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }

    public class RadioButtonGroupView : VerticalStackLayout
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(RadioButtonGroupView), -1, BindingMode.TwoWay,
            propertyChanged: (b, o, n) =>
            {
                var group = (RadioButtonGroupView)b;
                group.Check((int)n);
                group.SelectedItemChanged?.Invoke(group, EventArgs.Empty);
            });

        public event EventHandler SelectedItemChanged;

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        IList<RadioButton> Buttons => Children.OfType<RadioButton>().ToList();

        internal void Select(RadioButton button) => SelectedIndex = Buttons.IndexOf(button);

        void Check(int index)
        {
            var buttons = Buttons;
            for (int i = 0; i < buttons.Count; i++)
                buttons[i].IsChecked = i == index;
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            if (child is RadioButton button)
            {
                if (button.IsChecked)
                    Select(button);
                else if (Buttons.IndexOf(button) == SelectedIndex)
                    button.IsChecked = true;
            }
        }
    }
}
