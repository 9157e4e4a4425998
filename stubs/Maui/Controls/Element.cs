// Stand-in for Microsoft.Maui.Controls (headless, see README): the element tree, resources lookup, styles and dynamic resources.
using System.Collections;
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    /// <summary>
    /// Builds the element tree that styling and binding rely on. Setting Parent through
    /// AddLogicalChild and its kin passes down the binding context and calls OnAncestryChanged,
    /// which reapplies styles, dynamic resources and ancestor-based bindings through the subtree.
    /// Resource lookup walks up the parents, then falls back to Application.Current, and a
    /// ResourceDictionary raises Changed for its own and merged edits so the owner reapplies.
    /// ApplyStyles merges implicit, class and explicit styles into one setter per property on the
    /// Style layer and clears properties it no longer sets. VisualElement and View add common
    /// properties, focus and load flags, and gesture recognizers kept as logical children.
    /// </summary>
    public class ElementEventArgs : EventArgs
    {
        public ElementEventArgs(Element element) => Element = element;
        public Element Element { get; }
    }

    public class Element : BindableObject, IElement
    {
        Element _parent;
        readonly List<Element> _logical = new();
        ResourceDictionary _resources;
        Dictionary<BindableProperty, string> _dynamic;
        HashSet<BindableProperty> _styled = new();
        IList<string> _styleClass;

        public Guid Id { get; } = Guid.NewGuid();
        public string StyleId { get; set; }
        public string AutomationId { get; set; }
        public string ClassId { get; set; }

        public event EventHandler ParentChanged;
        public event EventHandler<ElementEventArgs> ChildAdded;
        public event EventHandler<ElementEventArgs> ChildRemoved;

        public Element Parent
        {
            get => _parent;
            set
            {
                if (ReferenceEquals(_parent, value)) return;
                _parent = value;
                if (value != null) SetInheritedBindingContext(this, value.BindingContext);
                OnParentSet();
                ParentChanged?.Invoke(this, EventArgs.Empty);
                OnAncestryChanged();
            }
        }

        protected virtual void OnParentSet() { }
        protected virtual void OnChildAdded(Element child) => ChildAdded?.Invoke(this, new ElementEventArgs(child));
        protected virtual void OnChildRemoved(Element child, int oldLogicalIndex) => ChildRemoved?.Invoke(this, new ElementEventArgs(child));

        public IReadOnlyList<Element> LogicalChildren => _logical;

        public void AddLogicalChild(Element element)
        {
            if (element == null || _logical.Contains(element)) return;
            _logical.Add(element);
            element.Parent = this;
            OnChildAdded(element);
        }

        public void InsertLogicalChild(int index, Element element)
        {
            if (element == null || _logical.Contains(element)) return;
            _logical.Insert(Math.Min(index, _logical.Count), element);
            element.Parent = this;
            OnChildAdded(element);
        }

        public bool RemoveLogicalChild(Element element)
        {
            var index = element == null ? -1 : _logical.IndexOf(element);
            if (index < 0) return false;
            _logical.RemoveAt(index);
            if (ReferenceEquals(element.Parent, this)) element.Parent = null;
            OnChildRemoved(element, index);
            return true;
        }

        public void ClearLogicalChildren()
        {
            foreach (var child in _logical.ToList()) RemoveLogicalChild(child);
        }

        public virtual IEnumerable<Element> GetVisualChildren() => _logical;

        internal void SwapChild(Element oldChild, Element newChild)
        {
            if (oldChild != null) RemoveLogicalChild(oldChild);
            if (newChild != null) AddLogicalChild(newChild);
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in _logical.ToList()) SetInheritedBindingContext(child, BindingContext);
            base.OnBindingContextChanged();
        }

        // ---- resources
        public ResourceDictionary Resources
        {
            get
            {
                if (_resources == null) { _resources = new ResourceDictionary(); _resources.Changed += OnResourcesChanged; }
                return _resources;
            }
            set
            {
                if (ReferenceEquals(_resources, value)) return;
                if (_resources != null) _resources.Changed -= OnResourcesChanged;
                _resources = value;
                if (_resources != null) _resources.Changed += OnResourcesChanged;
                OnResourcesChanged();
            }
        }

        internal ResourceDictionary ResourcesOrNull => _resources;

        void OnResourcesChanged() => OnAncestryChanged();

        public bool TryGetResource(string key, out object value)
        {
            for (var e = this; e != null; e = e.Parent)
                if (e._resources != null && e._resources.TryGetValue(key, out value)) return true;
            var app = Application.Current;
            if (app != null && !IsInTree(app) && app.ResourcesOrNull != null && app.ResourcesOrNull.TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }

        bool IsInTree(Element ancestor)
        {
            for (var e = this; e != null; e = e.Parent) if (ReferenceEquals(e, ancestor)) return true;
            return false;
        }

        internal void OnAncestryChanged()
        {
            ApplyStyles();
            ResolveDynamicResources();
            foreach (var be in AllBindings()) if (be.UsesAncestors) be.Apply();
            foreach (var child in _logical.ToList()) child.OnAncestryChanged();
        }

        // ---- styles
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(Element), null,
            propertyChanged: (b, o, n) => ((Element)b).ApplyStyles());

        public Style Style
        {
            get => (Style)GetValue(StyleProperty);
            set => SetValue(StyleProperty, value);
        }

        public IList<string> StyleClass
        {
            get => _styleClass ??= new List<string>();
            set { _styleClass = value; ApplyStyles(); }
        }

        public IList<string> @class
        {
            get => StyleClass;
            set => StyleClass = value;
        }

        internal void ApplyStyles()
        {
            var styles = new List<Style>();
            var explicitStyle = Style;
            var implicitStyle = FindImplicitStyle();
            if (implicitStyle != null && (explicitStyle == null || implicitStyle.CanCascade)) styles.Add(implicitStyle);
            if (_styleClass != null)
                foreach (var cls in _styleClass)
                    if (cls != null && TryGetResource(Style.StyleClassPrefix + cls, out var found) && found is IList<Style> classStyles)
                        styles.AddRange(classStyles.Where(s => s.TargetType == null || s.TargetType.IsInstanceOfType(this)));
            if (explicitStyle != null) styles.Add(explicitStyle);

            var setters = new Dictionary<BindableProperty, Setter>();
            foreach (var style in styles)
                foreach (var setter in style.AllSetters())
                    if (setter.Property != null && string.IsNullOrEmpty(setter.TargetName)) setters[setter.Property] = setter;

            foreach (var p in _styled.Where(p => !setters.ContainsKey(p)).ToList())
            {
                RemoveBindingCore(p, Layer.Style);
                ClearLayer(p, Layer.Style);
            }
            _styled = new HashSet<BindableProperty>(setters.Keys);
            foreach (var setter in setters.Values) setter.ApplyTo(this, Layer.Style);
        }

        Style FindImplicitStyle()
        {
            for (var t = GetType(); t != null && t != typeof(BindableObject); t = t.BaseType)
                if (TryGetResource(t.FullName, out var v) && v is Style s && (t == GetType() || s.ApplyToDerivedTypes)) return s;
            return null;
        }

        // ---- dynamic resources
        public void SetDynamicResource(BindableProperty property, string key)
        {
            (_dynamic ??= new())[property] = key;
            if (TryGetResource(key, out var value)) SetValueCore(property, value, Layer.Local, null);
        }

        public void RemoveDynamicResource(BindableProperty property) => _dynamic?.Remove(property);

        void ResolveDynamicResources()
        {
            if (_dynamic == null) return;
            foreach (var (p, key) in _dynamic.ToList())
                if (TryGetResource(key, out var value)) SetValueCore(p, value, Layer.Local, null);
        }

        // ---- names
        public object FindByName(string name)
        {
            for (var e = this; e != null; e = e.Parent)
            {
                var scope = NameScope.GetNameScope(e);
                var found = scope?.FindByName(name);
                if (found != null) return found;
            }
            return null;
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => element.FindByName(name) is T t ? t : default;
    }

    public class NavigableElement : Element
    {
        public INavigation Navigation => NavigationImpl.For(this);
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public class VisualElement : NavigableElement, IView
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true,
            propertyChanged: (b, o, n) => VisualStateManager.Reevaluate((VisualElement)b));
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create(nameof(MinimumWidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MaximumWidthRequestProperty = BindableProperty.Create(nameof(MaximumWidthRequest), typeof(double), typeof(VisualElement), double.PositiveInfinity);
        public static readonly BindableProperty MaximumHeightRequestProperty = BindableProperty.Create(nameof(MaximumHeightRequest), typeof(double), typeof(VisualElement), double.PositiveInfinity);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), null);
        public static readonly BindableProperty BackgroundProperty = BindableProperty.Create(nameof(Background), typeof(Brush), typeof(VisualElement), null);
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Create(nameof(TranslationX), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty TranslationYProperty = BindableProperty.Create(nameof(TranslationY), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty RotationProperty = BindableProperty.Create(nameof(Rotation), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty ZIndexProperty = BindableProperty.Create(nameof(ZIndex), typeof(int), typeof(VisualElement), 0);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty ShadowProperty = BindableProperty.Create(nameof(Shadow), typeof(Shadow), typeof(VisualElement), null);
        public static readonly BindableProperty FlowDirectionProperty = BindableProperty.Create(nameof(FlowDirection), typeof(FlowDirection), typeof(VisualElement), FlowDirection.MatchParent);

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public double MaximumWidthRequest { get => (double)GetValue(MaximumWidthRequestProperty); set => SetValue(MaximumWidthRequestProperty, value); }
        public double MaximumHeightRequest { get => (double)GetValue(MaximumHeightRequestProperty); set => SetValue(MaximumHeightRequestProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
        public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
        public int ZIndex { get => (int)GetValue(ZIndexProperty); set => SetValue(ZIndexProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public Shadow Shadow { get => (Shadow)GetValue(ShadowProperty); set => SetValue(ShadowProperty, value); }
        public FlowDirection FlowDirection { get => (FlowDirection)GetValue(FlowDirectionProperty); set => SetValue(FlowDirectionProperty, value); }

        /// <summary>
        /// Width and Height only echo the requested sizes in this stub, so they stay -1 until a
        /// request is set; in Maui they hold the size given by layout.
        /// </summary>
        public double Width => WidthRequest;
        public double Height => HeightRequest;
        public bool IsFocused { get; private set; }
        public bool IsLoaded { get; private set; }

        public event EventHandler Loaded;
        public event EventHandler Unloaded;
        /// <summary>
        /// Nothing in this stub raises SizeChanged, unlike Maui, which raises it when layout
        /// changes Width or Height.
        /// </summary>
        public event EventHandler SizeChanged;
        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        /// <summary>
        /// Always succeeds here: it sets the flag and raises Focused even for a disabled or hidden
        /// element. In Maui the request goes to the platform view and can return false.
        /// </summary>
        public bool Focus()
        {
            if (IsFocused) return true;
            IsFocused = true;
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        public void Unfocus()
        {
            if (!IsFocused) return;
            IsFocused = false;
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        /// <summary>
        /// Raises Loaded once, on the first call here or when the element is attached under a
        /// loaded VisualElement. Maui raises Loaded when the platform view joins a window.
        /// </summary>
        public void SendLoaded()
        {
            if (IsLoaded) return;
            IsLoaded = true;
            Loaded?.Invoke(this, EventArgs.Empty);
        }

        internal static void SendLoaded(Element element)
        {
            if (element is VisualElement ve) ve.SendLoaded();
            foreach (var child in element.LogicalChildren.ToList()) SendLoaded(child);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent is VisualElement { IsLoaded: true }) SendLoaded(this);
            else if (Parent == null && IsLoaded) { IsLoaded = false; Unloaded?.Invoke(this, EventArgs.Empty); }
        }
    }

    public class View : VisualElement, IView
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }

        readonly GestureList _gestures;
        public View() => _gestures = new GestureList(this);
        public IList<IGestureRecognizer> GestureRecognizers => _gestures;

        sealed class GestureList : Collection<IGestureRecognizer>
        {
            readonly View _owner;
            public GestureList(View owner) => _owner = owner;
            protected override void InsertItem(int index, IGestureRecognizer item)
            {
                base.InsertItem(index, item);
                if (item is Element e) _owner.AddLogicalChild(e);
            }
            protected override void RemoveItem(int index)
            {
                if (this[index] is Element e) _owner.RemoveLogicalChild(e);
                base.RemoveItem(index);
            }
        }

        public override IEnumerable<Element> GetVisualChildren() => LogicalChildren.Where(c => c is not IGestureRecognizer);
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public struct LayoutOptions : IEquatable<LayoutOptions>
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }
        public static readonly LayoutOptions Start = new(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new(LayoutAlignment.Fill, true);
        public bool Equals(LayoutOptions o) => Alignment == o.Alignment && Expands == o.Expands;
        public override bool Equals(object obj) => obj is LayoutOptions o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(Alignment, Expands);
        public static bool operator ==(LayoutOptions a, LayoutOptions b) => a.Equals(b);
        public static bool operator !=(LayoutOptions a, LayoutOptions b) => !a.Equals(b);
    }

    public interface IGestureRecognizer { }

    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> _inner = new();
        readonly ObservableCollection<ResourceDictionary> _merged = new();
        Uri _source;

        public static Action<string, ResourceDictionary> SourceLoader { get; set; }

        internal event Action Changed;

        public ResourceDictionary()
        {
            _merged.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null) foreach (ResourceDictionary d in e.OldItems) d.Changed -= RaiseChanged;
                if (e.NewItems != null) foreach (ResourceDictionary d in e.NewItems) d.Changed += RaiseChanged;
                RaiseChanged();
            };
        }

        void RaiseChanged() => Changed?.Invoke();

        public ICollection<ResourceDictionary> MergedDictionaries => _merged;

        public Uri Source
        {
            get => _source;
            set
            {
                _source = value;
                if (value == null) return;
                if (SourceLoader == null) throw new InvalidOperationException("ResourceDictionary.SourceLoader is not set (XAML runtime not loaded)");
                SourceLoader(value.OriginalString, this);
                RaiseChanged();
            }
        }

        public void SetAndLoadSource(Uri value, string resourcePath, System.Reflection.Assembly assembly, System.Xml.IXmlLineInfo lineInfo) => Source = value;

        public void Add(string key, object value)
        {
            _inner[key] = value;
            RaiseChanged();
        }

        public void Add(Style style)
        {
            if (!string.IsNullOrEmpty(style.Class))
            {
                var key = Style.StyleClassPrefix + style.Class;
                if (!_inner.TryGetValue(key, out var list) || list is not List<Style> styles) _inner[key] = styles = new List<Style>();
                styles.Add(style);
                RaiseChanged();
                return;
            }
            Add(style.TargetType.FullName, style);
        }

        public void Add(ResourceDictionary mergedResourceDictionary) => _merged.Add(mergedResourceDictionary);

        public object this[string key]
        {
            get => TryGetValue(key, out var v) ? v : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            set { _inner[key] = value; RaiseChanged(); }
        }

        public bool TryGetValue(string key, out object value)
        {
            if (_inner.TryGetValue(key, out value)) return true;
            for (int i = _merged.Count - 1; i >= 0; i--)
                if (_merged[i].TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }

        public bool ContainsKey(string key) => TryGetValue(key, out _);
        public bool Remove(string key) { var r = _inner.Remove(key); if (r) RaiseChanged(); return r; }
        public void Clear() { _inner.Clear(); RaiseChanged(); }
        public int Count => _inner.Count;
        public ICollection<string> Keys => _inner.Keys;
        public ICollection<object> Values => _inner.Values;
        public bool IsReadOnly => false;
        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Contains(item);
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)_inner).CopyTo(array, arrayIndex);
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => Remove(item.Key);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Microsoft.Maui.Controls.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
        void UnregisterName(string name);
    }

    public class NameScope : INameScope
    {
        readonly Dictionary<string, object> _names = new();

        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);
        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);
        public static void SetNameScope(BindableObject bindable, INameScope value) => bindable.SetValue(NameScopeProperty, value);

        public object FindByName(string name) => _names.TryGetValue(name, out var v) ? v : null;
        public void RegisterName(string name, object scopedElement)
        {
            if (_names.ContainsKey(name)) throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
            _names[name] = scopedElement;
        }
        public void UnregisterName(string name) => _names.Remove(name);
    }
}
