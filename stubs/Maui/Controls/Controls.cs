// Stand-in for Microsoft.Maui.Controls (headless, see README): the leaf controls, their events and activation hooks.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    /// <summary>
    /// Imitates the MAUI leaf controls without any UI. Each control keeps its state in bindable
    /// properties, made either directly or through the generic helper here, which takes the
    /// property and owner types from its type arguments. Property-changed callbacks raise the
    /// matching events (TextChanged, Toggled, CheckedChanged, ValueChanged, DateSelected). The Send
    /// methods let code act as a user would: they raise events and then run any bound command whose
    /// CanExecute allows it. Picker keeps SelectedIndex and SelectedItem in step through a guard
    /// flag, and the view animations apply their final value through UiLoop after a short delay.
    /// </summary>
    static class BindableProperties
    {
        public static BindableProperty Create<TOwner, T>(string name, T defaultValue = default, BindingMode mode = BindingMode.OneWay, BindingPropertyChangedDelegate changed = null) =>
            BindableProperty.Create(name, typeof(T), typeof(TOwner), defaultValue, mode, propertyChanged: changed);
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value) => Value = value;
        public bool Value { get; }
    }

    public class CheckedChangedEventArgs : EventArgs
    {
        public CheckedChangedEventArgs(bool value) => Value = value;
        public bool Value { get; }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(double oldValue, double newValue) { OldValue = oldValue; NewValue = newValue; }
        public double OldValue { get; }
        public double NewValue { get; }
    }

    public class DateChangedEventArgs : EventArgs
    {
        public DateChangedEventArgs(DateTime oldDate, DateTime newDate) { OldDate = oldDate; NewDate = newDate; }
        public DateTime OldDate { get; }
        public DateTime NewDate { get; }
    }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) => Parameter = parameter;
        public object Parameter { get; }
    }

    [ContentProperty(nameof(Spans))]
    public class FormattedString : Element
    {
        public IList<Span> Spans { get; } = new List<Span>();
        public override string ToString() => string.Concat(Spans.Select(s => s.Text));
        public static implicit operator FormattedString(string text) => new() { Spans = { new Span { Text = text } } };
    }

    public class Span : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperties.Create<Span, string>(nameof(Text));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public double FontSize { get; set; }
    }

    [ContentProperty(nameof(Text))]
    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperties.Create<Label, string>(nameof(Text));
        public static readonly BindableProperty FormattedTextProperty = BindableProperties.Create<Label, FormattedString>(nameof(FormattedText), null, BindingMode.OneWay,
            (b, o, n) => { if (o is Element oe) ((Element)b).RemoveLogicalChild(oe); if (n is Element ne) ((Element)b).AddLogicalChild(ne); });
        public static readonly BindableProperty TextColorProperty = BindableProperties.Create<Label, Color>(nameof(TextColor));
        public static readonly BindableProperty FontSizeProperty = BindableProperties.Create<Label, double>(nameof(FontSize), 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperties.Create<Label, FontAttributes>(nameof(FontAttributes));
        public static readonly BindableProperty FontFamilyProperty = BindableProperties.Create<Label, string>(nameof(FontFamily));
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperties.Create<Label, TextAlignment>(nameof(HorizontalTextAlignment));
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperties.Create<Label, TextAlignment>(nameof(VerticalTextAlignment), TextAlignment.Center);
        public static readonly BindableProperty LineBreakModeProperty = BindableProperties.Create<Label, LineBreakMode>(nameof(LineBreakMode), LineBreakMode.WordWrap);
        public static readonly BindableProperty MaxLinesProperty = BindableProperties.Create<Label, int>(nameof(MaxLines), -1);
        public static readonly BindableProperty TextTransformProperty = BindableProperties.Create<Label, TextTransform>(nameof(TextTransform), TextTransform.Default);
        public static readonly BindableProperty TextDecorationsProperty = BindableProperties.Create<Label, TextDecorations>(nameof(TextDecorations));
        public static readonly BindableProperty PaddingProperty = BindableProperties.Create<Label, Thickness>(nameof(Padding));
        public static readonly BindableProperty LineHeightProperty = BindableProperties.Create<Label, double>(nameof(LineHeight), -1d);
        public static readonly BindableProperty CharacterSpacingProperty = BindableProperties.Create<Label, double>(nameof(CharacterSpacing));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public FormattedString FormattedText { get => (FormattedString)GetValue(FormattedTextProperty); set => SetValue(FormattedTextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
        public int MaxLines { get => (int)GetValue(MaxLinesProperty); set => SetValue(MaxLinesProperty, value); }
        public TextTransform TextTransform { get => (TextTransform)GetValue(TextTransformProperty); set => SetValue(TextTransformProperty, value); }
        public TextDecorations TextDecorations { get => (TextDecorations)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public double LineHeight { get => (double)GetValue(LineHeightProperty); set => SetValue(LineHeightProperty, value); }
        public double CharacterSpacing { get => (double)GetValue(CharacterSpacingProperty); set => SetValue(CharacterSpacingProperty, value); }
        public override IEnumerable<Element> GetVisualChildren() => Enumerable.Empty<Element>();
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperties.Create<Button, string>(nameof(Text));
        public static readonly BindableProperty TextColorProperty = BindableProperties.Create<Button, Color>(nameof(TextColor));
        public static readonly BindableProperty FontSizeProperty = BindableProperties.Create<Button, double>(nameof(FontSize), 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperties.Create<Button, FontAttributes>(nameof(FontAttributes));
        public static readonly BindableProperty FontFamilyProperty = BindableProperties.Create<Button, string>(nameof(FontFamily));
        public static readonly BindableProperty CornerRadiusProperty = BindableProperties.Create<Button, int>(nameof(CornerRadius), -1);
        public static readonly BindableProperty BorderWidthProperty = BindableProperties.Create<Button, double>(nameof(BorderWidth), -1d);
        public static readonly BindableProperty BorderColorProperty = BindableProperties.Create<Button, Color>(nameof(BorderColor));
        public static readonly BindableProperty PaddingProperty = BindableProperties.Create<Button, Thickness>(nameof(Padding));
        public static readonly BindableProperty ImageSourceProperty = BindableProperties.Create<Button, ImageSource>(nameof(ImageSource));
        public static readonly BindableProperty TextTransformProperty = BindableProperties.Create<Button, TextTransform>(nameof(TextTransform), TextTransform.Default);
        public static readonly BindableProperty LineBreakModeProperty = BindableProperties.Create<Button, LineBreakMode>(nameof(LineBreakMode), LineBreakMode.NoWrap);
        public static readonly BindableProperty CommandProperty = BindableProperties.Create<Button, ICommand>(nameof(Command), null, BindingMode.OneWay, (b, o, n) => ((Button)b).OnCommandChanged((ICommand)o, (ICommand)n));
        public static readonly BindableProperty CommandParameterProperty = BindableProperties.Create<Button, object>(nameof(CommandParameter));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        public TextTransform TextTransform { get => (TextTransform)GetValue(TextTransformProperty); set => SetValue(TextTransformProperty, value); }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        public event EventHandler Clicked;
        public event EventHandler Pressed;
        public event EventHandler Released;

        void OnCommandChanged(ICommand oldCommand, ICommand newCommand)
        {
            if (oldCommand != null) oldCommand.CanExecuteChanged -= OnCanExecuteChanged;
            if (newCommand != null) newCommand.CanExecuteChanged += OnCanExecuteChanged;
        }
        /// <summary>
        /// This only raises a property change for Command. MAUI also refreshes the button's
        /// IsEnabled from CanExecute, which this stub never does, so a command that cannot execute
        /// leaves the button enabled.
        /// </summary>
        void OnCanExecuteChanged(object sender, EventArgs e) => OnPropertyChanged(nameof(Command));

        /// <summary>
        /// Raises Pressed and Released before Clicked, which MAUI's SendClicked does not do. The
        /// bound command runs last, and only when CanExecute with CommandParameter returns true.
        /// </summary>
        public void SendClicked()
        {
            Pressed?.Invoke(this, EventArgs.Empty);
            Released?.Invoke(this, EventArgs.Empty);
            Clicked?.Invoke(this, EventArgs.Empty);
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
        }
        public void SendPressed() => Pressed?.Invoke(this, EventArgs.Empty);
        public void SendReleased() => Released?.Invoke(this, EventArgs.Empty);
    }

    public class ImageButton : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperties.Create<ImageButton, ImageSource>(nameof(Source));
        public static readonly BindableProperty AspectProperty = BindableProperties.Create<ImageButton, Aspect>(nameof(Aspect));
        public static readonly BindableProperty CornerRadiusProperty = BindableProperties.Create<ImageButton, int>(nameof(CornerRadius));
        public static readonly BindableProperty BorderWidthProperty = BindableProperties.Create<ImageButton, double>(nameof(BorderWidth));
        public static readonly BindableProperty BorderColorProperty = BindableProperties.Create<ImageButton, Color>(nameof(BorderColor));
        public static readonly BindableProperty PaddingProperty = BindableProperties.Create<ImageButton, Thickness>(nameof(Padding));
        public static readonly BindableProperty CommandProperty = BindableProperties.Create<ImageButton, ICommand>(nameof(Command));
        public static readonly BindableProperty CommandParameterProperty = BindableProperties.Create<ImageButton, object>(nameof(CommandParameter));
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public event EventHandler Clicked;
        public event EventHandler Pressed;
        public event EventHandler Released;
        public void SendClicked()
        {
            Pressed?.Invoke(this, EventArgs.Empty);
            Released?.Invoke(this, EventArgs.Empty);
            Clicked?.Invoke(this, EventArgs.Empty);
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
        }
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperties.Create<Image, ImageSource>(nameof(Source));
        public static readonly BindableProperty AspectProperty = BindableProperties.Create<Image, Aspect>(nameof(Aspect));
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        /// <summary>
        /// Always false in this stub. In MAUI it reports whether the image source is still loading.
        /// </summary>
        public bool IsLoading => false;
    }

    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = BindableProperties.Create<BoxView, Color>(nameof(Color));
        public static readonly BindableProperty CornerRadiusProperty = BindableProperties.Create<BoxView, CornerRadius>(nameof(CornerRadius));
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }

    public abstract class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(InputView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
        public static readonly BindableProperty PlaceholderProperty = BindableProperties.Create<InputView, string>(nameof(Placeholder));
        public static readonly BindableProperty PlaceholderColorProperty = BindableProperties.Create<InputView, Color>(nameof(PlaceholderColor));
        public static readonly BindableProperty TextColorProperty = BindableProperties.Create<InputView, Color>(nameof(TextColor));
        public static readonly BindableProperty FontSizeProperty = BindableProperties.Create<InputView, double>(nameof(FontSize), 14d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperties.Create<InputView, FontAttributes>(nameof(FontAttributes));
        public static readonly BindableProperty FontFamilyProperty = BindableProperties.Create<InputView, string>(nameof(FontFamily));
        public static readonly BindableProperty KeyboardProperty = BindableProperties.Create<InputView, Keyboard>(nameof(Keyboard), Keyboard.Default);
        public static readonly BindableProperty MaxLengthProperty = BindableProperties.Create<InputView, int>(nameof(MaxLength), int.MaxValue);
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperties.Create<InputView, bool>(nameof(IsReadOnly));
        public static readonly BindableProperty IsSpellCheckEnabledProperty = BindableProperties.Create<InputView, bool>(nameof(IsSpellCheckEnabled), true);
        public static readonly BindableProperty IsTextPredictionEnabledProperty = BindableProperties.Create<InputView, bool>(nameof(IsTextPredictionEnabled), true);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperties.Create<InputView, TextAlignment>(nameof(HorizontalTextAlignment));
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperties.Create<InputView, TextAlignment>(nameof(VerticalTextAlignment), TextAlignment.Center);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Color PlaceholderColor { get => (Color)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public bool IsSpellCheckEnabled { get => (bool)GetValue(IsSpellCheckEnabledProperty); set => SetValue(IsSpellCheckEnabledProperty, value); }
        public bool IsTextPredictionEnabled { get => (bool)GetValue(IsTextPredictionEnabledProperty); set => SetValue(IsTextPredictionEnabledProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public event EventHandler<TextChangedEventArgs> TextChanged;
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty IsPasswordProperty = BindableProperties.Create<Entry, bool>(nameof(IsPassword));
        public static readonly BindableProperty ReturnTypeProperty = BindableProperties.Create<Entry, ReturnType>(nameof(ReturnType));
        public static readonly BindableProperty ReturnCommandProperty = BindableProperties.Create<Entry, ICommand>(nameof(ReturnCommand));
        public static readonly BindableProperty ReturnCommandParameterProperty = BindableProperties.Create<Entry, object>(nameof(ReturnCommandParameter));
        public static readonly BindableProperty ClearButtonVisibilityProperty = BindableProperties.Create<Entry, ClearButtonVisibility>(nameof(ClearButtonVisibility));
        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
        public ReturnType ReturnType { get => (ReturnType)GetValue(ReturnTypeProperty); set => SetValue(ReturnTypeProperty, value); }
        public ICommand ReturnCommand { get => (ICommand)GetValue(ReturnCommandProperty); set => SetValue(ReturnCommandProperty, value); }
        public object ReturnCommandParameter { get => GetValue(ReturnCommandParameterProperty); set => SetValue(ReturnCommandParameterProperty, value); }
        public ClearButtonVisibility ClearButtonVisibility { get => (ClearButtonVisibility)GetValue(ClearButtonVisibilityProperty); set => SetValue(ClearButtonVisibilityProperty, value); }
        public event EventHandler Completed;
        public void SendCompleted()
        {
            Completed?.Invoke(this, EventArgs.Empty);
            if (ReturnCommand?.CanExecute(ReturnCommandParameter) == true) ReturnCommand.Execute(ReturnCommandParameter);
        }
    }

    public enum ClearButtonVisibility { Never, WhileEditing }

    public class Editor : InputView
    {
        public static readonly BindableProperty AutoSizeProperty = BindableProperties.Create<Editor, EditorAutoSizeOption>(nameof(AutoSize));
        public EditorAutoSizeOption AutoSize { get => (EditorAutoSizeOption)GetValue(AutoSizeProperty); set => SetValue(AutoSizeProperty, value); }
        public event EventHandler Completed;
        public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public enum EditorAutoSizeOption { Disabled, TextChanges }

    public class SearchBar : InputView
    {
        public static readonly BindableProperty SearchCommandProperty = BindableProperties.Create<SearchBar, ICommand>(nameof(SearchCommand));
        public static readonly BindableProperty SearchCommandParameterProperty = BindableProperties.Create<SearchBar, object>(nameof(SearchCommandParameter));
        public ICommand SearchCommand { get => (ICommand)GetValue(SearchCommandProperty); set => SetValue(SearchCommandProperty, value); }
        public object SearchCommandParameter { get => GetValue(SearchCommandParameterProperty); set => SetValue(SearchCommandParameterProperty, value); }
        public event EventHandler SearchButtonPressed;
        public void OnSearchButtonPressed()
        {
            SearchButtonPressed?.Invoke(this, EventArgs.Empty);
            if (SearchCommand?.CanExecute(SearchCommandParameter) == true) SearchCommand.Execute(SearchCommandParameter);
        }
    }

    public class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(Switch), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)));
        public static readonly BindableProperty OnColorProperty = BindableProperties.Create<Switch, Color>(nameof(OnColor));
        public static readonly BindableProperty ThumbColorProperty = BindableProperties.Create<Switch, Color>(nameof(ThumbColor));
        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
        public Color OnColor { get => (Color)GetValue(OnColorProperty); set => SetValue(OnColorProperty, value); }
        public Color ThumbColor { get => (Color)GetValue(ThumbColorProperty); set => SetValue(ThumbColorProperty, value); }
        public event EventHandler<ToggledEventArgs> Toggled;
    }

    public class CheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CheckBox)b).CheckedChanged?.Invoke(b, new CheckedChangedEventArgs((bool)n)));
        public static readonly BindableProperty ColorProperty = BindableProperties.Create<CheckBox, Color>(nameof(Color));
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
    }

    public class RadioButton : TemplatedView
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(RadioButton), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((RadioButton)b).OnIsCheckedChanged((bool)n));
        public static readonly BindableProperty ContentProperty = BindableProperties.Create<RadioButton, object>(nameof(Content));
        public static readonly BindableProperty ValueProperty = BindableProperties.Create<RadioButton, object>(nameof(Value));
        public static readonly BindableProperty GroupNameProperty = BindableProperties.Create<RadioButton, string>(nameof(GroupName));
        public static readonly BindableProperty TextColorProperty = BindableProperties.Create<RadioButton, Color>(nameof(TextColor));
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public string GroupName { get => (string)GetValue(GroupNameProperty); set => SetValue(GroupNameProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

        void OnIsCheckedChanged(bool value)
        {
            if (value && Parent != null)
                foreach (var sibling in Parent.LogicalChildren.OfType<RadioButton>())
                    if (!ReferenceEquals(sibling, this) && sibling.GroupName == GroupName) sibling.IsChecked = false;
            CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(value));
        }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperties.Create<ActivityIndicator, bool>(nameof(IsRunning));
        public static readonly BindableProperty ColorProperty = BindableProperties.Create<ActivityIndicator, Color>(nameof(Color));
        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class ProgressBar : View
    {
        public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(double), typeof(ProgressBar), 0d,
            coerceValue: (b, v) => Math.Clamp((double)v, 0, 1));
        public static readonly BindableProperty ProgressColorProperty = BindableProperties.Create<ProgressBar, Color>(nameof(ProgressColor));
        public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }
        public Color ProgressColor { get => (Color)GetValue(ProgressColorProperty); set => SetValue(ProgressColorProperty, value); }
        /// <summary>
        /// Sets Progress at once, ignores length and easing, and returns an already completed task,
        /// while MAUI animates toward the value over length milliseconds. The value still passes
        /// through the 0..1 clamp of ProgressProperty, so ProgressTo(1.5, 250, null) leaves
        /// Progress at 1.
        /// </summary>
        public Task<bool> ProgressTo(double value, uint length, Easing easing) { Progress = value; return Task.FromResult(true); }
    }

    public class Stepper : View
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(Stepper), 0d, BindingMode.TwoWay,
            coerceValue: (b, v) => Math.Clamp((double)v, ((Stepper)b).Minimum, ((Stepper)b).Maximum),
            propertyChanged: (b, o, n) => ((Stepper)b).ValueChanged?.Invoke(b, new ValueChangedEventArgs((double)o, (double)n)));
        public static readonly BindableProperty MinimumProperty = BindableProperties.Create<Stepper, double>(nameof(Minimum), 0d);
        public static readonly BindableProperty MaximumProperty = BindableProperties.Create<Stepper, double>(nameof(Maximum), 100d);
        public static readonly BindableProperty IncrementProperty = BindableProperties.Create<Stepper, double>(nameof(Increment), 1d);
        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double Increment { get => (double)GetValue(IncrementProperty); set => SetValue(IncrementProperty, value); }
        public event EventHandler<ValueChangedEventArgs> ValueChanged;
    }

    public class DatePicker : View
    {
        /// <summary>
        /// Date is not coerced into MinimumDate..MaximumDate or cut to its date part here, unlike
        /// MAUI. Each instance gets DateTime.Today as its default through defaultValueCreator.
        /// </summary>
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime), typeof(DatePicker), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((DatePicker)b).DateSelected?.Invoke(b, new DateChangedEventArgs((DateTime)o, (DateTime)n)),
            defaultValueCreator: b => DateTime.Today);
        public static readonly BindableProperty MinimumDateProperty = BindableProperties.Create<DatePicker, DateTime>(nameof(MinimumDate), new DateTime(1900, 1, 1));
        public static readonly BindableProperty MaximumDateProperty = BindableProperties.Create<DatePicker, DateTime>(nameof(MaximumDate), new DateTime(2100, 12, 31));
        public static readonly BindableProperty FormatProperty = BindableProperties.Create<DatePicker, string>(nameof(Format), "d");
        public static readonly BindableProperty TextColorProperty = BindableProperties.Create<DatePicker, Color>(nameof(TextColor));
        public DateTime Date { get => (DateTime)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public DateTime MinimumDate { get => (DateTime)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }
        public DateTime MaximumDate { get => (DateTime)GetValue(MaximumDateProperty); set => SetValue(MaximumDateProperty, value); }
        public string Format { get => (string)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public event EventHandler<DateChangedEventArgs> DateSelected;
    }

    public class Picker : View
    {
        bool _syncing;
        public static readonly BindableProperty TitleProperty = BindableProperties.Create<Picker, string>(nameof(Title));
        public static readonly BindableProperty TitleColorProperty = BindableProperties.Create<Picker, Color>(nameof(TitleColor));
        public static readonly BindableProperty TextColorProperty = BindableProperties.Create<Picker, Color>(nameof(TextColor));
        public static readonly BindableProperty FontSizeProperty = BindableProperties.Create<Picker, double>(nameof(FontSize), 14d);
        public static readonly BindableProperty ItemsSourceProperty = BindableProperties.Create<Picker, IList>(nameof(ItemsSource), null, BindingMode.OneWay, (b, o, n) => ((Picker)b).OnItemsSourceChanged((IList)o, (IList)n));
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(Picker), -1, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Picker)b).OnSelectedIndexChanged());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(Picker), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Picker)b).OnSelectedItemChanged());

        public Picker()
        {
            var items = new System.Collections.ObjectModel.ObservableCollection<string>();
            Items = items;
            items.CollectionChanged += (s, e) => { if (ItemsSource == null) ClampIndex(); };
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Color TitleColor { get => (Color)GetValue(TitleColorProperty); set => SetValue(TitleColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public IList<string> Items { get; }
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public BindingBase ItemDisplayBinding { get; set; }
        public event EventHandler SelectedIndexChanged;

        /// <summary>
        /// Items is not filled from ItemsSource in this stub. MAUI mirrors the display strings of
        /// ItemsSource into Items, but here Items stays as the caller left it, and selection reads
        /// ItemsSource whenever it is set.
        /// </summary>
        IList Current => ItemsSource ?? (IList)Items;

        public string GetDisplay(object item)
        {
            if (item == null) return null;
            if (ItemDisplayBinding is Binding b && !string.IsNullOrEmpty(b.Path) && b.Path != ".")
            {
                var part = PathPart.Parse(b.Path);
                object cur = item;
                foreach (var p in part) if (cur == null || !p.TryGet(cur, out cur)) return item.ToString();
                return cur?.ToString();
            }
            return item.ToString();
        }

        void OnItemsSourceChanged(IList oldValue, IList newValue)
        {
            if (oldValue is INotifyCollectionChanged o) o.CollectionChanged -= OnSourceCollectionChanged;
            if (newValue is INotifyCollectionChanged n) n.CollectionChanged += OnSourceCollectionChanged;
            if (SelectedItem != null && newValue != null && newValue.Contains(SelectedItem)) { OnSelectedItemChanged(); return; }
            ClampIndex();
        }

        void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (UiLoop.IsRunning && !UiLoop.IsUiThread) UiLoop.Post(ClampIndex); else ClampIndex();
        }

        void ClampIndex()
        {
            var list = Current;
            if (SelectedItem != null && list.Contains(SelectedItem)) { SetSelectedIndexSilently(list.IndexOf(SelectedItem)); return; }
            SelectedIndex = Math.Min(SelectedIndex, list.Count - 1);
            OnSelectedIndexChanged();
        }

        void SetSelectedIndexSilently(int index)
        {
            _syncing = true;
            try { SelectedIndex = index; } finally { _syncing = false; }
        }

        void OnSelectedIndexChanged()
        {
            if (_syncing) return;
            var list = Current;
            _syncing = true;
            try { SelectedItem = SelectedIndex >= 0 && SelectedIndex < list.Count ? list[SelectedIndex] : null; }
            finally { _syncing = false; }
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        void OnSelectedItemChanged()
        {
            if (_syncing) return;
            var index = SelectedItem == null ? -1 : Current.IndexOf(SelectedItem);
            if (index == SelectedIndex) return;
            _syncing = true;
            try { SelectedIndex = index; } finally { _syncing = false; }
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class TapGestureRecognizer : Element, IGestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperties.Create<TapGestureRecognizer, ICommand>(nameof(Command));
        public static readonly BindableProperty CommandParameterProperty = BindableProperties.Create<TapGestureRecognizer, object>(nameof(CommandParameter));
        public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperties.Create<TapGestureRecognizer, int>(nameof(NumberOfTapsRequired), 1);
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }
        public event EventHandler<TappedEventArgs> Tapped;
        public void SendTapped(View sender)
        {
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
        }
    }

    public static class ViewExtensions
    {
        /// <summary>
        /// Ignores easing and waits min(length, 250) milliseconds, then posts the final value to
        /// UiLoop and completes with true. MAUI instead steps the property through the whole
        /// length. With length 1000 the value jumps after 250 ms, and with 100 it jumps after 100
        /// ms. Since the result is set inside the posted action, the task completes only after
        /// UiLoop runs it.
        /// </summary>
        static Task<bool> Animate(VisualElement view, uint length, Action apply)
        {
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Task.Delay((int)Math.Min(length, 250)).ContinueWith(_ => UiLoop.Post(() => { apply(); tcs.TrySetResult(true); }));
            return tcs.Task;
        }
        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null) =>
            Animate(view, length, () => { view.TranslationX = x; view.TranslationY = y; });
        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null) =>
            Animate(view, length, () => view.Opacity = opacity);
        public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null) =>
            Animate(view, length, () => view.Scale = scale);
        public static Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null) =>
            Animate(view, length, () => view.Rotation = rotation);
        public static Task<bool> TranslateToAsync(this VisualElement view, double x, double y, uint length = 250, Easing easing = null) => TranslateTo(view, x, y, length, easing);
        public static Task<bool> FadeToAsync(this VisualElement view, double opacity, uint length = 250, Easing easing = null) => FadeTo(view, opacity, length, easing);
        /// <summary>
        /// Empty body. MAUI aborts running animations, but here a value already scheduled by
        /// Animate is still applied later.
        /// </summary>
        public static void CancelAnimations(this VisualElement view) { }
    }
}
