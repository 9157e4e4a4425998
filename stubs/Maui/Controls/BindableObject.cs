// Stand-in for Microsoft.Maui.Controls (headless, see README): bindable objects, properties and value layers.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
    public delegate object CoerceValueDelegate(BindableObject bindable, object value);
    public delegate object CreateDefaultValueDelegate(BindableObject bindable);

    public sealed class BindablePropertyKey
    {
        internal BindablePropertyKey(BindableProperty property) => BindableProperty = property;
        public BindableProperty BindableProperty { get; }
    }

    public sealed class BindableProperty
    {
        public static readonly object UnsetValue = new object();
        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        public bool IsReadOnly { get; }
        public bool IsAttached { get; }
        internal ValidateValueDelegate ValidateValue;
        internal BindingPropertyChangedDelegate PropertyChanged;
        internal BindingPropertyChangingDelegate PropertyChanging;
        internal CoerceValueDelegate CoerceValue;
        internal CreateDefaultValueDelegate DefaultValueCreator;

        BindableProperty(string name, Type returnType, Type declaringType, object defaultValue, BindingMode mode, ValidateValueDelegate validate,
            BindingPropertyChangedDelegate changed, BindingPropertyChangingDelegate changing, CoerceValueDelegate coerce, CreateDefaultValueDelegate creator, bool readOnly, bool attached)
        {
            PropertyName = name; ReturnType = returnType; DeclaringType = declaringType;
            // This stub accepts any default value without a type check, while MAUI throws
            // ArgumentException when a non-null default does not match the return type.
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null) defaultValue = Activator.CreateInstance(returnType);
            DefaultValue = defaultValue;
            DefaultBindingMode = mode == BindingMode.Default ? BindingMode.OneWay : mode;
            ValidateValue = validate; PropertyChanged = changed; PropertyChanging = changing; CoerceValue = coerce; DefaultValueCreator = creator;
            IsReadOnly = readOnly; IsAttached = attached;
        }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null, BindingMode defaultBindingMode = BindingMode.OneWay,
            ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null) =>
            new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false, false);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode = BindingMode.OneWay,
            ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null) =>
            new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false, true);

        public static BindablePropertyKey CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode = BindingMode.OneWayToSource,
            ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null) =>
            new BindablePropertyKey(new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true, false));

        public static BindablePropertyKey CreateAttachedReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode = BindingMode.OneWayToSource,
            ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null) =>
            new BindablePropertyKey(new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true, true));

        public override string ToString() => DeclaringType?.Name + "." + PropertyName;
    }

    // Value layers, lowest to highest: style setters, local values/bindings/dynamic resources, visual-state setters.
    internal enum Layer { Style = 0, Local = 1, State = 2 }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        internal sealed class Slot
        {
            public readonly object[] Values = new object[3];
            public readonly bool[] Has = new bool[3];
            public readonly BindingExpression[] Bindings = new BindingExpression[3];
            public object Default;
            public bool DefaultMade;
        }

        readonly Dictionary<BindableProperty, Slot> _slots = new();
        object _inheritedContext;

        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), null,
            propertyChanged: (b, o, n) => b.OnBindingContextChangedCore());

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public IDispatcher Dispatcher => Microsoft.Maui.Dispatching.Dispatcher.Main;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        internal object InheritedBindingContext => _inheritedContext;

        public object GetValue(BindableProperty property)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            if (_slots.TryGetValue(property, out var slot))
            {
                for (int i = 2; i >= 0; i--) if (slot.Has[i]) return slot.Values[i];
                if (property == BindingContextProperty) return _inheritedContext;
                if (!slot.DefaultMade) { slot.Default = MakeDefault(property); slot.DefaultMade = true; }
                return slot.Default;
            }
            if (property == BindingContextProperty) return _inheritedContext;
            if (property.DefaultValueCreator == null) return property.DefaultValue;
            slot = GetSlot(property);
            slot.Default = MakeDefault(property); slot.DefaultMade = true;
            return slot.Default;
        }

        object MakeDefault(BindableProperty p) => p.DefaultValueCreator != null ? p.DefaultValueCreator(this) : p.DefaultValue;

        Slot GetSlot(BindableProperty p)
        {
            if (!_slots.TryGetValue(p, out var slot)) _slots[p] = slot = new Slot();
            return slot;
        }

        /// <summary>
        /// This stub writes read-only properties too, while MAUI throws InvalidOperationException
        /// when the public SetValue is given a read-only BindableProperty.
        /// </summary>
        public void SetValue(BindableProperty property, object value)
        {
            if (_slots.TryGetValue(property, out var slot) && slot.Bindings[(int)Layer.Local] is { } be)
            {
                if (be.Mode == BindingMode.OneWay || be.Mode == BindingMode.OneTime) RemoveBinding(property);
            }
            SetValueCore(property, value, Layer.Local, null);
        }

        public void SetValue(BindablePropertyKey propertyKey, object value) => SetValue(propertyKey.BindableProperty, value);

        /// <summary>
        /// Clearing a read-only property is likewise allowed here, whereas MAUI throws
        /// InvalidOperationException.
        /// </summary>
        public void ClearValue(BindableProperty property) => ClearLayer(property, Layer.Local);
        public void ClearValue(BindablePropertyKey propertyKey) => ClearValue(propertyKey.BindableProperty);

        public bool IsSet(BindableProperty property) =>
            _slots.TryGetValue(property, out var slot) && (slot.Has[0] || slot.Has[1] || slot.Has[2]);

        internal bool HasLocal(BindableProperty property) =>
            _slots.TryGetValue(property, out var slot) && (slot.Has[1] || slot.Bindings[1] != null);

        internal void SetValueCore(BindableProperty property, object value, Layer layer, BindingExpression from)
        {
            if (!TypeConversion.TryConvert(value, property.ReturnType, out value)) return;
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
            {
                if (from != null) return;
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
            }
            if (property.CoerceValue != null) value = property.CoerceValue(this, value);
            var slot = GetSlot(property);
            var old = GetValue(property);
            slot.Values[(int)layer] = value;
            slot.Has[(int)layer] = true;
            Changed(property, old, from);
        }

        internal void ClearLayer(BindableProperty property, Layer layer)
        {
            if (!_slots.TryGetValue(property, out var slot) || !slot.Has[(int)layer]) return;
            var old = GetValue(property);
            slot.Has[(int)layer] = false;
            slot.Values[(int)layer] = null;
            Changed(property, old, null);
        }

        void Changed(BindableProperty property, object old, BindingExpression from)
        {
            var now = GetValue(property);
            if (Equals(old, now)) return;
            // Both changing notifications run here after the new value is already stored, so
            // GetValue inside them returns it; MAUI raises them before the value changes.
            property.PropertyChanging?.Invoke(this, old, now);
            OnPropertyChanging(property.PropertyName);
            property.PropertyChanged?.Invoke(this, old, now);
            OnPropertyChanged(property.PropertyName);
            if (_slots.TryGetValue(property, out var slot))
                foreach (var be in slot.Bindings)
                    if (be != null && be != from) be.OnTargetChanged(now);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding) => SetBindingCore(targetProperty, binding, Layer.Local);

        internal void SetBindingCore(BindableProperty targetProperty, BindingBase binding, Layer layer)
        {
            // A null binding removes the existing one in this stub, unlike MAUI, which throws
            // ArgumentNullException.
            if (binding == null) { RemoveBindingCore(targetProperty, layer); return; }
            var slot = GetSlot(targetProperty);
            slot.Bindings[(int)layer]?.Detach();
            var be = new BindingExpression(this, targetProperty, binding, layer);
            slot.Bindings[(int)layer] = be;
            be.Apply();
        }

        public void RemoveBinding(BindableProperty property) => RemoveBindingCore(property, Layer.Local);

        internal void RemoveBindingCore(BindableProperty property, Layer layer)
        {
            if (!_slots.TryGetValue(property, out var slot) || slot.Bindings[(int)layer] == null) return;
            slot.Bindings[(int)layer].Detach();
            slot.Bindings[(int)layer] = null;
        }

        public BindingBase GetBinding(BindableProperty property) =>
            _slots.TryGetValue(property, out var slot) ? slot.Bindings[(int)Layer.Local]?.Binding : null;

        internal IEnumerable<BindingExpression> AllBindings()
        {
            foreach (var slot in _slots.Values.ToList())
                foreach (var be in slot.Bindings)
                    if (be != null) yield return be;
        }

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (bindable == null || ReferenceEquals(bindable._inheritedContext, value)) return;
            var slot = bindable._slots.TryGetValue(BindingContextProperty, out var s) ? s : null;
            var hasOwn = slot != null && (slot.Has[0] || slot.Has[1] || slot.Has[2]);
            var old = bindable.BindingContext;
            bindable._inheritedContext = value;
            if (slot != null)
                foreach (var be in slot.Bindings) be?.Apply();
            if (!hasOwn && !ReferenceEquals(old, bindable.BindingContext)) bindable.OnBindingContextChangedCore();
        }

        void OnBindingContextChangedCore()
        {
            foreach (var be in AllBindings())
                if (be.Property != BindingContextProperty && be.UsesContext) be.Apply();
            OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null) =>
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

        public void ApplyBindings()
        {
            foreach (var be in AllBindings()) be.Apply();
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null) =>
            self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));

        /// <summary>
        /// The dark value is ignored and light is set once as a local value, unlike MAUI, which
        /// sets a binding that follows the current app theme.
        /// </summary>
        public static void SetAppTheme<T>(this BindableObject self, BindableProperty targetProperty, T light, T dark) => self.SetValue(targetProperty, light);
        /// <summary>
        /// Here too light is always used, while MAUI switches between light and dark with the app
        /// theme.
        /// </summary>
        public static void SetAppThemeColor(this BindableObject self, BindableProperty targetProperty, Color light, Color dark) => self.SetValue(targetProperty, light);
    }
}
