// Stand-in for Microsoft.Maui.Controls (headless, see README): templates and commands.
using System.Windows.Input;

namespace Microsoft.Maui.Controls
{
    public class ElementTemplate
    {
        public ElementTemplate() { }
        public ElementTemplate(Func<object> loadTemplate) => LoadTemplate = loadTemplate;
        public Func<object> LoadTemplate { get; set; }
        /// <summary>
        /// With no LoadTemplate this returns null, unlike MAUI, which throws
        /// InvalidOperationException.
        /// </summary>
        public object CreateContent() => LoadTemplate?.Invoke();
    }

    public class DataTemplate : ElementTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate) { }
        public DataTemplate(Type type) : base(() => Activator.CreateInstance(type)) { }
        public IDictionary<BindableProperty, object> Values { get; } = new Dictionary<BindableProperty, object>();
        public IDictionary<BindableProperty, BindingBase> Bindings { get; } = new Dictionary<BindableProperty, BindingBase>();
        public void SetValue(BindableProperty property, object value) => Values[property] = value;
        public void SetBinding(BindableProperty property, BindingBase binding) => Bindings[property] = binding;

        internal object CreateFor(object item, BindableObject container)
        {
            var template = this is DataTemplateSelector selector ? selector.SelectTemplate(item, container) : this;
            var content = template?.CreateContent();
            if (content is BindableObject bo)
            {
                foreach (var (p, v) in template.Values) bo.SetValue(p, v);
                foreach (var (p, b) in template.Bindings) bo.SetBinding(p, b);
            }
            return content;
        }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var t = OnSelectTemplate(item, container);
            return t is DataTemplateSelector ? throw new NotSupportedException("DataTemplateSelector.OnSelectTemplate must not return another DataTemplateSelector") : t;
        }
        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    public class ControlTemplate : ElementTemplate
    {
        public ControlTemplate() { }
        public ControlTemplate(Func<object> createTemplate) : base(createTemplate) { }
        public ControlTemplate(Type type) : base(() => Activator.CreateInstance(type)) { }
    }

    public class Command : ICommand
    {
        readonly Action<object> _execute;
        readonly Func<object, bool> _canExecute;
        public Command(Action<object> execute) : this(execute, null) { }
        /// <summary>
        /// A null execute only shows up when Execute runs, as a NullReferenceException, whereas
        /// MAUI throws ArgumentNullException in this constructor.
        /// </summary>
        public Command(Action execute) : this(_ => execute(), null) { }
        public Command(Action<object> execute, Func<object, bool> canExecute) { _execute = execute ?? throw new ArgumentNullException(nameof(execute)); _canExecute = canExecute; }
        public Command(Action execute, Func<bool> canExecute) : this(_ => execute(), canExecute == null ? null : _ => canExecute()) { }
        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;
        public void Execute(object parameter) => _execute(parameter);
        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute) : base(o => execute(Cast(o))) { }
        public Command(Action<T> execute, Func<T, bool> canExecute) : base(o => execute(Cast(o)), o => canExecute(Cast(o))) { }
        static T Cast(object o) => o is T t ? t : Internals.TypeConversion.TryConvert(o, typeof(T), out var c) ? (T)c : default;
    }
}
