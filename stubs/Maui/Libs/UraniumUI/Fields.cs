// Stand-in for UraniumUI.Material (headless, see README): the input fields (TextField, DatePickerField) and the Material CheckBox.
namespace UraniumUI.Material.Controls
{
    public class InputField : View
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(InputField));
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(InputField));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public Thickness Padding { get; set; }
        public ImageSource Icon { get; set; }
        public IList<View> Attachments { get; } = new List<View>();
    }

    public class TextField : InputField
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextField), null, BindingMode.TwoWay);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Keyboard Keyboard { get; set; } = Keyboard.Default;
        public bool IsPassword { get; set; }
    }

    /// <summary>
    /// Empty here, so adding it to Attachments gives no button and never toggles IsPassword, unlike
    /// UraniumUI, whose attachment switches the password between hidden and shown.
    /// </summary>
    public class TextFieldPasswordShowHideAttachment : View
    {
    }

    public class DatePickerField : InputField
    {
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime?), typeof(DatePickerField), null, BindingMode.TwoWay);

        public DateTime? Date
        {
            get => (DateTime?)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }
    }

    public class CheckBox : InputKit.Shared.Controls.CheckBox
    {
    }
}
