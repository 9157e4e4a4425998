// Stand-in for Microsoft.Maui.Controls (headless, see README): item views that realize their templates eagerly for the device.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    internal sealed class ItemsRealizer
    {
        readonly Element _owner;
        readonly Func<object, Element> _create;
        IEnumerable _source;
        DataTemplate _template;
        List<(object item, Element view)> _items = new();

        public ItemsRealizer(Element owner, Func<object, Element> create) { _owner = owner; _create = create; }

        public IReadOnlyList<Element> Views => _items.Select(i => i.view).ToList();
        public IReadOnlyList<object> Items => _items.Select(i => i.item).ToList();
        public int Count => _items.Count;

        public void SetSource(IEnumerable source)
        {
            if (_source is INotifyCollectionChanged old) old.CollectionChanged -= OnCollectionChanged;
            _source = source;
            if (_source is INotifyCollectionChanged now) now.CollectionChanged += OnCollectionChanged;
            Sync();
        }

        public void SetTemplate(DataTemplate template)
        {
            _template = template;
            foreach (var (_, view) in _items) _owner.RemoveLogicalChild(view);
            _items.Clear();
            Sync();
        }

        public DataTemplate Template => _template;

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (UiLoop.IsRunning && !UiLoop.IsUiThread) UiLoop.Post(Sync);
            else Sync();
        }

        public void Sync()
        {
            var reuse = new Dictionary<object, Queue<Element>>(ReferenceEqualityComparer.Instance);
            var nulls = new Queue<Element>();
            foreach (var (item, view) in _items)
            {
                if (item == null) { nulls.Enqueue(view); continue; }
                if (!reuse.TryGetValue(item, out var q)) reuse[item] = q = new Queue<Element>();
                q.Enqueue(view);
            }
            var next = new List<(object, Element)>();
            if (_source != null)
                foreach (var item in _source.Cast<object>().ToList())
                {
                    Element view = null;
                    if (item == null) { if (nulls.Count > 0) view = nulls.Dequeue(); }
                    else if (reuse.TryGetValue(item, out var q) && q.Count > 0) view = q.Dequeue();
                    if (view == null)
                    {
                        view = _create(item);
                        if (view == null) continue;
                        view.BindingContext = item;
                        _owner.AddLogicalChild(view);
                    }
                    next.Add((item, view));
                }
            foreach (var view in reuse.Values.SelectMany(q => q).Concat(nulls)) _owner.RemoveLogicalChild(view);
            _items = next;
        }
    }

    public enum SelectionMode { None, Single, Multiple }
    public enum ItemsLayoutOrientation { Vertical, Horizontal }
    public enum ItemSizingStrategy { MeasureAllItems, MeasureFirstItem }

    /// <summary>
    /// Unlike MAUI's ItemsLayout, this one does not implement IItemsLayout, so a LinearItemsLayout
    /// or GridItemsLayout cannot be passed where an IItemsLayout is expected.
    /// </summary>
    public class ItemsLayout : BindableObject
    {
        protected ItemsLayout(ItemsLayoutOrientation orientation) => Orientation = orientation;
        public ItemsLayoutOrientation Orientation { get; }
    }

    public class LinearItemsLayout : ItemsLayout
    {
        public LinearItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        /// <summary>
        /// In MAUI this field holds a vertical LinearItemsLayout; in this stub it is null, so any
        /// code that reads it gets no layout at all.
        /// </summary>
        public static readonly IItemsLayout Vertical = null;
        public double ItemSpacing { get; set; }
    }

    public interface IItemsLayout { }

    public class GridItemsLayout : ItemsLayout
    {
        public GridItemsLayout(ItemsLayoutOrientation orientation) : base(orientation) { }
        public GridItemsLayout(int span, ItemsLayoutOrientation orientation) : base(orientation) => Span = span;
        public int Span { get; set; } = 1;
        public double VerticalItemSpacing { get; set; }
        public double HorizontalItemSpacing { get; set; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IReadOnlyList<object> previousSelection, IReadOnlyList<object> currentSelection)
        {
            PreviousSelection = previousSelection; CurrentSelection = currentSelection;
        }
        public IReadOnlyList<object> PreviousSelection { get; }
        public IReadOnlyList<object> CurrentSelection { get; }
    }

    public abstract class ItemsView : View
    {
        readonly ItemsRealizer _realizer;
        Element _emptyShown;

        protected ItemsView() => _realizer = new ItemsRealizer(this, CreateItemView);

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).OnItemsSourceChanged());
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).Realize(template: true));
        public static readonly BindableProperty EmptyViewProperty = BindableProperty.Create(nameof(EmptyView), typeof(object), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).OnEmptyViewChanged());
        public static readonly BindableProperty EmptyViewTemplateProperty = BindableProperty.Create(nameof(EmptyViewTemplate), typeof(DataTemplate), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).OnEmptyViewChanged());
        public static readonly BindableProperty RemainingItemsThresholdProperty = BindableProperty.Create(nameof(RemainingItemsThreshold), typeof(int), typeof(ItemsView), -1);
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ItemsView), ScrollBarVisibility.Default);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ItemsView), ScrollBarVisibility.Default);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object EmptyView { get => GetValue(EmptyViewProperty); set => SetValue(EmptyViewProperty, value); }
        public DataTemplate EmptyViewTemplate { get => (DataTemplate)GetValue(EmptyViewTemplateProperty); set => SetValue(EmptyViewTemplateProperty, value); }
        public int RemainingItemsThreshold { get => (int)GetValue(RemainingItemsThresholdProperty); set => SetValue(RemainingItemsThresholdProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        public ICommand RemainingItemsThresholdReachedCommand { get; set; }
        public event EventHandler RemainingItemsThresholdReached;
        public event EventHandler<ItemsViewScrolledEventArgs> Scrolled;

        public IReadOnlyList<Element> RealizedViews => _realizer.Views;
        /// <summary>
        /// Both ScrollTo overloads have empty bodies here and do nothing, while in MAUI they ask
        /// the platform view to scroll the given index or item into view.
        /// </summary>
        public void ScrollTo(int index, int groupIndex = -1, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true) { }
        public void ScrollTo(object item, object group = null, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true) { }

        Element CreateItemView(object item)
        {
            var template = ItemTemplate;
            if (template == null) return new Label { Text = item?.ToString() };
            var content = template.CreateFor(item, this);
            return content as Element ?? (content == null ? null : new Label { Text = content.ToString() });
        }

        void OnItemsSourceChanged()
        {
            _realizer.SetSource(ItemsSource);
            OnEmptyViewChanged();
        }

        void Realize(bool template)
        {
            _realizer.SetTemplate(ItemTemplate);
            OnEmptyViewChanged();
        }

        void OnEmptyViewChanged()
        {
            Element wanted = EmptyView as Element;
            if (wanted == null && EmptyViewTemplate != null) wanted = ReferenceEquals(_emptyShown?.BindingContext, EmptyView) && _emptyShown != null && _emptyShown is not Label ? _emptyShown : EmptyViewTemplate.CreateFor(EmptyView, this) as Element;
            if (wanted == null && EmptyView != null)
                wanted = _emptyShown is Label l && l.Text == EmptyView.ToString() ? _emptyShown : new Label { Text = EmptyView.ToString() };
            if (ReferenceEquals(wanted, _emptyShown)) return;
            if (_emptyShown != null) RemoveLogicalChild(_emptyShown);
            _emptyShown = wanted;
            if (wanted != null)
            {
                if (EmptyViewTemplate != null && EmptyView is not Element) wanted.BindingContext = EmptyView;
                AddLogicalChild(wanted);
            }
        }

        protected virtual IEnumerable<Element> HeaderViews() => Enumerable.Empty<Element>();
        protected virtual IEnumerable<Element> FooterViews() => Enumerable.Empty<Element>();

        public override IEnumerable<Element> GetVisualChildren()
        {
            _realizer.Sync();
            var body = _realizer.Count > 0 ? _realizer.Views : (_emptyShown != null ? new[] { _emptyShown } : Array.Empty<Element>());
            return HeaderViews().Concat(body).Concat(FooterViews()).ToList();
        }

        internal void RaiseScrolled() => Scrolled?.Invoke(this, new ItemsViewScrolledEventArgs());
        internal void RaiseRemainingItemsThresholdReached() => RemainingItemsThresholdReached?.Invoke(this, EventArgs.Empty);
    }

    public class ItemsViewScrolledEventArgs : EventArgs { }

    public class StructuredItemsView : ItemsView
    {
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(StructuredItemsView), null,
            propertyChanged: (b, o, n) => ((Element)b).SwapChild(o as Element, n as Element));
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(StructuredItemsView), null,
            propertyChanged: (b, o, n) => ((Element)b).SwapChild(o as Element, n as Element));
        /// <summary>
        /// In MAUI this property is typed IItemsLayout and defaults to a vertical linear layout;
        /// here it is a plain object that defaults to null, and the realizer ignores it.
        /// </summary>
        public static readonly BindableProperty ItemsLayoutProperty = BindableProperty.Create(nameof(ItemsLayout), typeof(object), typeof(StructuredItemsView), null);
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        public object ItemsLayout { get => GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }
        public ItemSizingStrategy ItemSizingStrategy { get; set; }
        protected override IEnumerable<Element> HeaderViews() => Header is Element e ? new[] { e } : Header is string s ? new Element[] { new Label { Text = s } } : Enumerable.Empty<Element>();
        protected override IEnumerable<Element> FooterViews() => Footer is Element e ? new[] { e } : Footer is string s ? new Element[] { new Label { Text = s } } : Enumerable.Empty<Element>();
    }

    public class SelectableItemsView : StructuredItemsView
    {
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SelectableItemsView), SelectionMode.None);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SelectableItemsView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SelectableItemsView)b).OnSelectionChanged(o == null ? Array.Empty<object>() : new[] { o }, n == null ? Array.Empty<object>() : new[] { n }));
        public static readonly BindableProperty SelectedItemsProperty = BindableProperty.Create(nameof(SelectedItems), typeof(IList<object>), typeof(SelectableItemsView), null, BindingMode.OneWay,
            defaultValueCreator: b => new ObservableCollection<object>());
        public static readonly BindableProperty SelectionChangedCommandProperty = BindableProperty.Create(nameof(SelectionChangedCommand), typeof(ICommand), typeof(SelectableItemsView), null);
        public static readonly BindableProperty SelectionChangedCommandParameterProperty = BindableProperty.Create(nameof(SelectionChangedCommandParameter), typeof(object), typeof(SelectableItemsView), null);

        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public IList<object> SelectedItems { get => (IList<object>)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }
        public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }
        public object SelectionChangedCommandParameter { get => GetValue(SelectionChangedCommandParameterProperty); set => SetValue(SelectionChangedCommandParameterProperty, value); }
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public void SelectItem(object item)
        {
            if (SelectionMode == SelectionMode.Multiple)
            {
                var previous = SelectedItems.ToList();
                if (!SelectedItems.Remove(item)) SelectedItems.Add(item);
                OnSelectionChanged(previous, SelectedItems.ToList());
            }
            else if (SelectionMode == SelectionMode.Single) SelectedItem = item;
        }

        void OnSelectionChanged(IReadOnlyList<object> previous, IReadOnlyList<object> current)
        {
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(previous, current));
            var cmd = SelectionChangedCommand;
            if (cmd != null && cmd.CanExecute(SelectionChangedCommandParameter)) cmd.Execute(SelectionChangedCommandParameter);
        }
    }

    public class GroupableItemsView : SelectableItemsView
    {
        public static readonly BindableProperty IsGroupedProperty = BindableProperty.Create(nameof(IsGrouped), typeof(bool), typeof(GroupableItemsView), false);
        public bool IsGrouped { get => (bool)GetValue(IsGroupedProperty); set => SetValue(IsGroupedProperty, value); }
    }

    public class CollectionView : GroupableItemsView { }

    public enum ListViewSelectionMode { None, Single }
    public enum SeparatorVisibility { Default, None }
    public enum ListViewCachingStrategy { RetainElement, RecycleElement, RecycleElementAndDataTemplate }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex) { Group = group; Item = item; ItemIndex = itemIndex; }
        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public abstract class Cell : Element
    {
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Height { get; set; } = -1;
        public IList<MenuItem> ContextActions { get; } = new List<MenuItem>();
        public event EventHandler Tapped;
        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        protected virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);
        internal void SendTapped() => OnTapped();
    }

    [ContentProperty(nameof(View))]
    public class ViewCell : Cell
    {
        View _view;
        public View View
        {
            get => _view;
            set { var old = _view; _view = value; SwapChild(old, value); }
        }
        public override IEnumerable<Element> GetVisualChildren() => _view == null ? Array.Empty<Element>() : new Element[] { _view };
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell), null);
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(TextCell), null);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
        /// <summary>
        /// TextColor, DetailColor, Command and CommandParameter are plain properties in this stub,
        /// unlike MAUI, where they are bindable properties that bindings can target. Tapping the
        /// cell also does not run Command here, because OnTapped is not overridden; MAUI's TextCell
        /// executes Command when its CanExecute allows.
        /// </summary>
        public Color TextColor { get; set; }
        public Color DetailColor { get; set; }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public override IEnumerable<Element> GetVisualChildren() => new Element[] { new Label { Text = Text }, new Label { Text = Detail } }.Where(l => ((Label)l).Text != null);
    }

    public class ListView : View
    {
        readonly ItemsRealizer _realizer;

        public ListView() => _realizer = new ItemsRealizer(this, CreateCell);
        /// <summary>
        /// The caching strategy argument is ignored here, while MAUI keeps it as the list's
        /// CachingStrategy.
        /// </summary>
        public ListView(ListViewCachingStrategy cachingStrategy) : this() { }

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b)._realizer.SetSource((IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b)._realizer.SetTemplate((DataTemplate)n));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            propertyChanged: (b, o, n) => ((ListView)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(ListViewSelectionMode), typeof(ListView), ListViewSelectionMode.Single);
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ListView), null);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView), null);
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((Element)b).SwapChild(o as Element, n as Element));
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((Element)b).SwapChild(o as Element, n as Element));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public IReadOnlyList<Element> RealizedViews => _realizer.Views;

        Element CreateCell(object item)
        {
            var template = ItemTemplate;
            if (template == null) return new TextCell { Text = item?.ToString() };
            var content = template.CreateFor(item, this);
            return content as Element ?? (content is View v ? new ViewCell { View = v } : null);
        }

        void OnSelectedItemChanged(object item)
        {
            var index = item == null ? -1 : _realizer.Items.ToList().IndexOf(item);
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, index));
        }

        public void SendItemTapped(object item)
        {
            var index = _realizer.Items.ToList().IndexOf(item);
            if (SelectionMode != ListViewSelectionMode.None) SelectedItem = item;
            if (index >= 0 && _realizer.Views[index] is Cell cell) cell.SendTapped();
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, index));
        }

        public void BeginRefresh() { IsRefreshing = true; if (RefreshCommand?.CanExecute(null) == true) RefreshCommand.Execute(null); }
        public void EndRefresh() => IsRefreshing = false;
        /// <summary>
        /// This ScrollTo is empty in this stub, unlike MAUI, which scrolls the list to the item.
        /// </summary>
        public void ScrollTo(object item, ScrollToPosition position, bool animated) { }

        public override IEnumerable<Element> GetVisualChildren()
        {
            _realizer.Sync();
            var list = new List<Element>();
            if (Header is Element h) list.Add(h);
            list.AddRange(_realizer.Views);
            if (Footer is Element f) list.Add(f);
            return list;
        }
    }
}
