// Stand-in for Microsoft.Maui.Controls (headless, see README): data binding (paths, INotifyPropertyChanged, modes, converters).
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.Controls
{
    /// <summary>
    /// Headless data binding: each BindingExpression ties one bindable property of a target to a
    /// source, which is an explicit Source, an Element ancestor found through
    /// RelativeBindingSource, or the target's binding context. Apply splits the path into PathPart
    /// segments and reads each one by reflection, list index, dictionary key or one-argument
    /// indexer. It subscribes to PropertyChanged and, for index segments, CollectionChanged. It
    /// then runs the converter, StringFormat, TargetNullValue or FallbackValue and TypeConversion
    /// before writing through SetValueCore. TwoWay and OneWayToSource push target changes back
    /// through ConvertBack, guarded so the source's own notification does not re-apply.
    /// </summary>
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public static readonly object DoNothing = new object();
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object TargetNullValue { get; set; }
        public object FallbackValue { get; set; }
    }

    public enum RelativeBindingSourceMode { TemplatedParent, Self, FindAncestor, FindAncestorBindingContext }

    public sealed class RelativeBindingSource
    {
        public RelativeBindingSource(RelativeBindingSourceMode mode, Type ancestorType = null, int ancestorLevel = 1)
        {
            Mode = mode; AncestorType = ancestorType; AncestorLevel = ancestorLevel;
        }
        public RelativeBindingSourceMode Mode { get; }
        public Type AncestorType { get; }
        public int AncestorLevel { get; }
        public static RelativeBindingSource Self { get; } = new RelativeBindingSource(RelativeBindingSourceMode.Self);
        public static RelativeBindingSource TemplatedParent { get; } = new RelativeBindingSource(RelativeBindingSourceMode.TemplatedParent);
    }

    public sealed class Binding : BindingBase
    {
        public Binding() { }
        /// <summary>
        /// A null or blank path passes without a check in this stub and parses to no parts, so the
        /// binding reads the source itself; Maui's Binding constructor throws for a null or
        /// whitespace path.
        /// </summary>
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source;
        }
        public string Path { get; set; } = ".";
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
        public string UpdateSourceEventName { get; set; }
        public static readonly string SelfPath = ".";
    }

    public sealed class TemplateBinding : BindingBase
    {
        public TemplateBinding() { }
        public TemplateBinding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat;
        }
        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
    }

    internal sealed class BindingExpression
    {
        readonly List<(object obj, Delegate handler)> _subs = new();
        object _leafObject;
        PathPart _leafPart;
        bool _resolved;
        bool _pushing;
        bool _detached;
        bool _appliedOnce;

        public BindingExpression(BindableObject target, BindableProperty property, BindingBase binding, Layer layer)
        {
            Target = target; Property = property; Binding = binding; Layer = layer;
        }

        public BindableObject Target { get; }
        public BindableProperty Property { get; }
        public BindingBase Binding { get; }
        public Layer Layer { get; }
        public BindingMode Mode => Binding.Mode == BindingMode.Default ? Property.DefaultBindingMode : Binding.Mode;
        string Path => (Binding as Binding)?.Path ?? (Binding as TemplateBinding)?.Path ?? ".";
        IValueConverter Converter => (Binding as Binding)?.Converter ?? (Binding as TemplateBinding)?.Converter;
        object ConverterParameter => (Binding as Binding)?.ConverterParameter ?? (Binding as TemplateBinding)?.ConverterParameter;
        public bool UsesContext => Binding is Binding b && b.Source == null;
        public bool UsesAncestors => Binding is TemplateBinding || (Binding is Binding b && b.Source is RelativeBindingSource r && r.Mode != RelativeBindingSourceMode.Self);

        public void Detach()
        {
            _detached = true;
            Unsubscribe();
        }

        void Unsubscribe()
        {
            foreach (var (obj, handler) in _subs)
            {
                if (obj is INotifyPropertyChanged npc && handler is PropertyChangedEventHandler ph) npc.PropertyChanged -= ph;
                if (obj is INotifyCollectionChanged ncc && handler is NotifyCollectionChangedEventHandler ch) ncc.CollectionChanged -= ch;
            }
            _subs.Clear();
        }

        object ResolveSource(out bool ok)
        {
            ok = true;
            if (Binding is TemplateBinding) return FindAncestor(e => e is TemplatedView, 1);
            var b = (Binding)Binding;
            if (b.Source is RelativeBindingSource rel)
            {
                switch (rel.Mode)
                {
                    case RelativeBindingSourceMode.Self: return Target;
                    case RelativeBindingSourceMode.TemplatedParent: return FindAncestor(e => e is TemplatedView, 1);
                    case RelativeBindingSourceMode.FindAncestor:
                        var a = FindAncestor(e => rel.AncestorType == null || rel.AncestorType.IsInstanceOfType(e), rel.AncestorLevel);
                        ok = a != null; return a;
                    case RelativeBindingSourceMode.FindAncestorBindingContext:
                        var c = FindAncestor(e => e.BindingContext != null && (rel.AncestorType == null || rel.AncestorType.IsInstanceOfType(e.BindingContext)), rel.AncestorLevel);
                        ok = c != null; return c?.BindingContext;
                }
            }
            if (b.Source != null) return b.Source;
            return Property == BindableObject.BindingContextProperty ? Target.InheritedBindingContext : Target.BindingContext;
        }

        Element FindAncestor(Func<Element, bool> match, int level)
        {
            var e = (Target as Element)?.Parent;
            while (e != null)
            {
                if (match(e) && --level <= 0) return e;
                e = e.Parent;
            }
            return null;
        }

        public void Apply()
        {
            if (_detached) return;
            if (Mode == BindingMode.OneTime && _appliedOnce && !UsesContext) return;
            _appliedOnce = true;
            Unsubscribe();
            var source = ResolveSource(out var ok);
            object value = null;
            _resolved = false;
            _leafObject = null;
            _leafPart = null;
            if (ok && source != null)
            {
                var parts = PathPart.Parse(Path);
                object current = source;
                if (parts.Count == 0) { value = current; _resolved = true; }
                for (int i = 0; i < parts.Count && current != null; i++)
                {
                    var part = parts[i];
                    if (Mode != BindingMode.OneTime) Subscribe(current, part);
                    if (i == parts.Count - 1)
                    {
                        _leafObject = current; _leafPart = part;
                        _resolved = part.TryGet(current, out value);
                    }
                    else if (!part.TryGet(current, out current)) break;
                }
            }
            if (Mode == BindingMode.OneWayToSource) { if (_resolved) PushToSource(Target.GetValue(Property)); return; }
            object result;
            if (!_resolved) result = Binding.FallbackValue ?? (Property.DefaultValueCreator != null ? Property.DefaultValueCreator(Target) : Property.DefaultValue);
            else
            {
                if (Converter != null) value = Converter.Convert(value, Property.ReturnType, ConverterParameter, CultureInfo.InvariantCulture);
                if (ReferenceEquals(value, BindingBase.DoNothing)) return;
                if (Binding.StringFormat != null && value != null) value = string.Format(CultureInfo.InvariantCulture, Binding.StringFormat, value);
                result = value ?? Binding.TargetNullValue;
            }
            if (!TypeConversion.TryConvert(result, Property.ReturnType, out result)) result = Property.DefaultValue;
            Target.SetValueCore(Property, result, Layer, this);
        }

        void Subscribe(object obj, PathPart part)
        {
            if (obj is INotifyPropertyChanged npc)
            {
                PropertyChangedEventHandler h = (s, e) =>
                {
                    if (_pushing) return;
                    var n = e.PropertyName;
                    if (string.IsNullOrEmpty(n) || n == part.Name || (part.Index != null && (n == "Item" || n.StartsWith("Item[")))) Reapply();
                };
                npc.PropertyChanged += h;
                _subs.Add((npc, h));
            }
            if (part.Index != null && part.Name == null && obj is INotifyCollectionChanged ncc)
            {
                NotifyCollectionChangedEventHandler h = (s, e) => Reapply();
                ncc.CollectionChanged += h;
                _subs.Add((ncc, h));
            }
        }

        void Reapply()
        {
            if (UiLoop.IsRunning && !UiLoop.IsUiThread) UiLoop.Post(Apply);
            else Apply();
        }

        public void OnTargetChanged(object newValue)
        {
            if (_detached || (Mode != BindingMode.TwoWay && Mode != BindingMode.OneWayToSource)) return;
            if (!_resolved || _leafObject == null) return;
            PushToSource(newValue);
        }

        void PushToSource(object newValue)
        {
            var leafType = _leafPart.GetMemberType(_leafObject);
            if (leafType == null) return;
            var value = newValue;
            if (Converter != null) value = Converter.ConvertBack(value, leafType, ConverterParameter, CultureInfo.InvariantCulture);
            if (ReferenceEquals(value, BindingBase.DoNothing)) return;
            if (!TypeConversion.TryConvert(value, leafType, out value)) return;
            _pushing = true;
            try { _leafPart.TrySet(_leafObject, value); }
            finally { _pushing = false; }
        }
    }

    internal sealed class PathPart
    {
        public string Name;
        public string Index;

        public static List<PathPart> Parse(string path)
        {
            var list = new List<PathPart>();
            if (string.IsNullOrWhiteSpace(path)) return list;
            path = path.Trim();
            if (path == ".") return list;
            foreach (var raw in path.Split('.'))
            {
                var seg = raw.Trim();
                if (seg.Length == 0) continue;
                var br = seg.IndexOf('[');
                if (br < 0) { list.Add(new PathPart { Name = seg }); continue; }
                if (br > 0) list.Add(new PathPart { Name = seg.Substring(0, br) });
                while (br >= 0)
                {
                    var end = seg.IndexOf(']', br);
                    list.Add(new PathPart { Index = seg.Substring(br + 1, end - br - 1).Trim() });
                    br = seg.IndexOf('[', end);
                }
            }
            return list;
        }

        static PropertyInfo FindProperty(Type t, string name) =>
            t.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);

        static PropertyInfo FindIndexer(Type t, string index, out object key)
        {
            key = index;
            foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var ps = p.GetIndexParameters();
                if (ps.Length != 1) continue;
                if (ps[0].ParameterType == typeof(int) && int.TryParse(index, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i)) { key = i; return p; }
                if (ps[0].ParameterType == typeof(string)) { key = index; return p; }
            }
            return null;
        }

        public bool TryGet(object obj, out object value)
        {
            value = null;
            try
            {
                if (Name != null)
                {
                    var p = FindProperty(obj.GetType(), Name);
                    if (p == null || !p.CanRead) return false;
                    value = p.GetValue(obj);
                    return true;
                }
                if (obj is IList list && int.TryParse(Index, out var i)) { if (i < 0 || i >= list.Count) return false; value = list[i]; return true; }
                if (obj is IDictionary dict) { if (!dict.Contains(Index)) return false; value = dict[Index]; return true; }
                var ix = FindIndexer(obj.GetType(), Index, out var key);
                if (ix == null) return false;
                value = ix.GetValue(obj, new[] { key });
                return true;
            }
            catch (TargetInvocationException) { return false; }
            catch (ArgumentException) { return false; }
            catch (KeyNotFoundException) { return false; }
        }

        public Type GetMemberType(object obj)
        {
            if (Name != null) return FindProperty(obj.GetType(), Name) is { CanWrite: true } p ? p.PropertyType : null;
            return FindIndexer(obj.GetType(), Index, out _)?.PropertyType ?? typeof(object);
        }

        public void TrySet(object obj, object value)
        {
            try
            {
                if (Name != null) { FindProperty(obj.GetType(), Name)?.SetValue(obj, value); return; }
                if (obj is IList list && int.TryParse(Index, out var i)) { list[i] = value; return; }
                var ix = FindIndexer(obj.GetType(), Index, out var key);
                ix?.SetValue(obj, value, new[] { key });
            }
            catch (Exception ex) when (ex is TargetInvocationException || ex is ArgumentException) { UiLoop.Report(ex.InnerException ?? ex); }
        }
    }
}

namespace Microsoft.Maui.Controls.Internals
{
    public static class TypeConversion
    {
        public static Func<object, Type, object> Fallback { get; set; }

        public static bool TryConvert(object value, Type type, out object result)
        {
            result = value;
            if (type == typeof(object)) return true;
            var under = Nullable.GetUnderlyingType(type);
            if (value == null)
            {
                if (type.IsValueType && under == null) result = Activator.CreateInstance(type);
                return true;
            }
            if (type.IsInstanceOfType(value)) return true;
            var t = under ?? type;
            if (t.IsInstanceOfType(value)) return true;
            try
            {
                if (t == typeof(string)) { result = System.Convert.ToString(value, CultureInfo.InvariantCulture); return true; }
                if (value is string s && s.Length == 0 && under != null) { result = null; return true; }
                foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(value.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static)))
                    if ((m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.ReturnType == t && m.GetParameters() is { Length: 1 } ps && ps[0].ParameterType.IsInstanceOfType(value))
                    { result = m.Invoke(null, new[] { value }); return true; }
                if (t.IsEnum)
                {
                    if (value is string es) { result = Enum.Parse(t, es.Trim(), true); return true; }
                    result = Enum.ToObject(t, value); return true;
                }
                if (value is string str && Fallback != null && !(t.IsPrimitive || t == typeof(decimal) || t == typeof(DateTime)))
                {
                    result = Fallback(str, t);
                    return result != null;
                }
                if (t == typeof(DateTime) && value is DateTimeOffset dto) { result = dto.DateTime; return true; }
                if (t == typeof(DateTime) && value is string ds) { result = DateTime.Parse(ds, CultureInfo.InvariantCulture); return true; }
                if (t == typeof(TimeSpan) && value is string ts) { result = TimeSpan.Parse(ts, CultureInfo.InvariantCulture); return true; }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(t))
                {
                    if (value is string ns && (t == typeof(double) || t == typeof(float) || t == typeof(decimal))) value = ns.Replace(',', '.');
                    result = System.Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
                    return true;
                }
                if (Fallback != null) { result = Fallback(value, t); return result != null; }
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException || ex is TargetInvocationException)
            {
            }
            result = null;
            return false;
        }
    }
}
