// Stand-in for Microsoft.Maui.Controls (headless, see README): styles, setters, visual states and state triggers.
using System.Collections;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.Controls
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) => Name = name;
        public string Name { get; }
    }

    [ContentProperty(nameof(Setters))]
    public sealed class Style
    {
        public const string StyleClassPrefix = "Microsoft.Maui.Controls.StyleClass.";
        public Style() { }
        public Style(Type targetType) => TargetType = targetType;
        public Type TargetType { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public Style BasedOn { get; set; }
        public string BaseResourceKey { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public bool CanCascade { get; set; }
        public string Class { get; set; }

        internal IEnumerable<Setter> AllSetters()
        {
            if (BasedOn != null && !ReferenceEquals(BasedOn, this))
                foreach (var s in BasedOn.AllSetters()) yield return s;
            foreach (var s in Setters) yield return s;
        }
    }

    [ContentProperty(nameof(Value))]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
        public string TargetName { get; set; }

        internal void ApplyTo(BindableObject target, Layer layer)
        {
            if (target == null || Property == null) return;
            switch (Value)
            {
                case BindingBase binding:
                    target.SetBindingCore(Property, binding, layer);
                    break;
                case DynamicResource dyn:
                    target.RemoveBindingCore(Property, layer);
                    if (target is Element e && e.TryGetResource(dyn.Key, out var rv)) target.SetValueCore(Property, rv, layer, null);
                    break;
                default:
                    target.RemoveBindingCore(Property, layer);
                    target.SetValueCore(Property, Value, layer, null);
                    break;
            }
        }
    }

    public class VisualStateGroupList : IList<VisualStateGroup>
    {
        readonly ObservableCollection<VisualStateGroup> _groups = new();
        internal event Action Changed;
        public VisualStateGroupList() => _groups.CollectionChanged += (s, e) => Changed?.Invoke();
        public VisualStateGroupList(bool isDefault) : this() { }
        public VisualStateGroup this[int index] { get => _groups[index]; set => _groups[index] = value; }
        public int Count => _groups.Count;
        public bool IsReadOnly => false;
        /// <summary>
        /// Groups are added without any check, so duplicate group or state names are kept; MAUI
        /// validates the groups as they are added and throws InvalidOperationException on duplicate
        /// names.
        /// </summary>
        public void Add(VisualStateGroup item) => _groups.Add(item);
        public void Clear() => _groups.Clear();
        public bool Contains(VisualStateGroup item) => _groups.Contains(item);
        public void CopyTo(VisualStateGroup[] array, int arrayIndex) => _groups.CopyTo(array, arrayIndex);
        public IEnumerator<VisualStateGroup> GetEnumerator() => _groups.GetEnumerator();
        public int IndexOf(VisualStateGroup item) => _groups.IndexOf(item);
        public void Insert(int index, VisualStateGroup item) => _groups.Insert(index, item);
        public bool Remove(VisualStateGroup item) => _groups.Remove(item);
        public void RemoveAt(int index) => _groups.RemoveAt(index);
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [ContentProperty(nameof(States))]
    public sealed class VisualStateGroup
    {
        public string Name { get; set; }
        public IList<VisualState> States { get; } = new List<VisualState>();
        public VisualState CurrentState { get; internal set; }
    }

    [ContentProperty(nameof(Setters))]
    public sealed class VisualState
    {
        public VisualState() { }
        public string Name { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public IList<StateTriggerBase> StateTriggers { get; } = new List<StateTriggerBase>();
        public Type TargetType { get; set; }
    }

    public abstract class StateTriggerBase : BindableObject
    {
        public bool IsActive { get; private set; }
        public event EventHandler IsActiveChanged;
        protected void SetActive(bool active)
        {
            if (IsActive == active) return;
            IsActive = active;
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
            // Every tracked element is re-evaluated on each change, not only the group that holds
            // this trigger, as in MAUI.
            VisualStateManager.ReevaluateAll();
        }
        internal virtual bool IsTriggerActive(Element element) => IsActive;
    }

    public sealed class StateTrigger : StateTriggerBase
    {
        public static readonly BindableProperty IsActiveProperty = BindableProperty.Create("IsActive", typeof(bool), typeof(StateTrigger), false,
            propertyChanged: (b, o, n) => ((StateTrigger)b).SetActive((bool)n));
        public new bool IsActive { get => (bool)GetValue(IsActiveProperty); set => SetValue(IsActiveProperty, value); }
    }

    public sealed class OrientationStateTrigger : StateTriggerBase
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(DisplayOrientation), typeof(OrientationStateTrigger), DisplayOrientation.Unknown);
        public DisplayOrientation Orientation { get => (DisplayOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        /// <summary>
        /// Activity is computed from HeadlessDeviceState on each evaluation and is never set
        /// through SetActive, so IsActive stays false and IsActiveChanged never fires; MAUI's
        /// trigger sets it when the display orientation changes.
        /// </summary>
        internal override bool IsTriggerActive(Element element) => HeadlessDeviceState.Orientation == Orientation;
    }

    public static class VisualStateManager
    {
        public static class CommonStates
        {
            public const string Normal = "Normal";
            public const string Disabled = "Disabled";
            public const string Focused = "Focused";
            public const string Selected = "Selected";
            public const string PointerOver = "PointerOver";
        }

        sealed class Runtime
        {
            public VisualStateGroupList List;
            public readonly Dictionary<VisualStateGroup, VisualState> Current = new();
            public readonly Dictionary<VisualStateGroup, List<(BindableObject target, BindableProperty property)>> Applied = new();
            public readonly Dictionary<VisualStateGroup, string> Requested = new();
        }

        static readonly ConditionalWeakTable<Element, Runtime> _runtimes = new();
        static readonly List<WeakReference<Element>> _live = new();

        public static readonly BindableProperty VisualStateGroupsProperty = BindableProperty.CreateAttached("VisualStateGroups", typeof(VisualStateGroupList), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => { if (b is Element e) Attach(e, (VisualStateGroupList)n); },
            defaultValueCreator: b =>
            {
                var list = new VisualStateGroupList();
                if (b is Element e) list.Changed += () => { if (ReferenceEquals(b.GetValue(VisualStateGroupsProperty), list)) Attach(e, list); };
                return list;
            });

        public static IList<VisualStateGroup> GetVisualStateGroups(VisualElement visualElement) => (IList<VisualStateGroup>)visualElement.GetValue(VisualStateGroupsProperty);
        public static void SetVisualStateGroups(VisualElement visualElement, VisualStateGroupList value) => visualElement.SetValue(VisualStateGroupsProperty, value);
        public static bool HasVisualStateGroups(VisualElement element) => element.IsSet(VisualStateGroupsProperty);

        public static bool GoToState(VisualElement visualElement, string name)
        {
            if (!_runtimes.TryGetValue(visualElement, out var rt) || rt.List == null) return false;
            var found = false;
            foreach (var group in rt.List)
                if (group.States.Any(s => s.Name == name)) { rt.Requested[group] = name; found = true; }
            Reevaluate(visualElement);
            return found;
        }

        static void Attach(Element element, VisualStateGroupList list)
        {
            var rt = _runtimes.GetValue(element, _ =>
            {
                lock (_live) _live.Add(new WeakReference<Element>(element));
                return new Runtime();
            });
            if (!ReferenceEquals(rt.List, list))
            {
                foreach (var group in rt.Current.Keys.ToList()) Unapply(rt, group);
                rt.Current.Clear();
                rt.Requested.Clear();
                rt.List = list;
            }
            Reevaluate(element);
            if (UiLoop.IsRunning) UiLoop.Post(() => Reevaluate(element));
        }

        static void Unapply(Runtime rt, VisualStateGroup group)
        {
            if (!rt.Applied.TryGetValue(group, out var applied)) return;
            foreach (var (target, property) in applied)
            {
                target.RemoveBindingCore(property, Layer.State);
                target.ClearLayer(property, Layer.State);
            }
            rt.Applied.Remove(group);
        }

        internal static void Reevaluate(Element element)
        {
            if (element == null || !_runtimes.TryGetValue(element, out var rt) || rt.List == null) return;
            foreach (var group in rt.List.ToList())
            {
                var state = group.States.FirstOrDefault(s => s.StateTriggers.Any(t => t.IsTriggerActive(element)));
                if (state == null)
                {
                    var name = rt.Requested.TryGetValue(group, out var req) ? req
                        : element is VisualElement { IsEnabled: false } && group.States.Any(s => s.Name == CommonStates.Disabled) ? CommonStates.Disabled : CommonStates.Normal;
                    state = group.States.FirstOrDefault(s => s.Name == name && s.StateTriggers.Count == 0)
                        ?? group.States.FirstOrDefault(s => s.Name == name);
                }
                rt.Current.TryGetValue(group, out var current);
                if (ReferenceEquals(current, state)) continue;
                Unapply(rt, group);
                rt.Current[group] = state;
                group.CurrentState = state;
                if (state == null) continue;
                var applied = new List<(BindableObject, BindableProperty)>();
                foreach (var setter in state.Setters)
                {
                    var target = string.IsNullOrEmpty(setter.TargetName) ? element : element.FindByName(setter.TargetName) as BindableObject;
                    if (target == null || setter.Property == null) continue;
                    setter.ApplyTo(target, Layer.State);
                    applied.Add((target, setter.Property));
                }
                rt.Applied[group] = applied;
            }
        }

        internal static void ReevaluateAll()
        {
            List<Element> alive = new();
            lock (_live)
            {
                _live.RemoveAll(w => !w.TryGetTarget(out _));
                foreach (var w in _live) if (w.TryGetTarget(out var e)) alive.Add(e);
            }
            foreach (var e in alive) Reevaluate(e);
        }
    }
}

namespace Microsoft.Maui.Controls.Internals
{
    public sealed class DynamicResource
    {
        public DynamicResource(string key) => Key = key;
        public string Key { get; }
    }
}
