// Stand-in for UraniumUI.Material (headless, see README): DataGrid realizes a header row and, per item, one cell per column bound to the item.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace UraniumUI.Material.Controls
{
    public class DataGridColumn
    {
        string _title;
        BindingBase _valueBinding;
        DataTemplate _cellItemTemplate;

        internal event Action Changed;

        public string Title { get => _title; set { _title = value; Changed?.Invoke(); } }
        public BindingBase ValueBinding { get => _valueBinding; set { _valueBinding = value; Changed?.Invoke(); } }
        public DataTemplate CellItemTemplate { get => _cellItemTemplate; set { _cellItemTemplate = value; Changed?.Invoke(); } }
        public GridLength Width { get; set; } = GridLength.Star;
    }

    public class DataGrid : Border
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(DataGrid),
            propertyChanged: (b, o, n) => ((DataGrid)b).Watch(o, n));
        public static readonly BindableProperty ColumnsProperty = BindableProperty.Create(nameof(Columns), typeof(IList<DataGridColumn>), typeof(DataGrid),
            propertyChanged: (b, o, n) => ((DataGrid)b).Watch(o, n));
        /// <summary>
        /// Stored only: setting it to true generates no columns here, whereas UraniumUI builds
        /// columns from the item's properties.
        /// </summary>
        public static readonly BindableProperty UseAutoColumnsProperty = BindableProperty.Create(nameof(UseAutoColumns), typeof(bool), typeof(DataGrid), false);
        public static readonly BindableProperty SelectionColorProperty = BindableProperty.Create(nameof(SelectionColor), typeof(Color), typeof(DataGrid));
        public static readonly BindableProperty EmptyViewProperty = BindableProperty.Create(nameof(EmptyView), typeof(View), typeof(DataGrid),
            propertyChanged: (b, o, n) => ((Element)b).SwapChild((Element)o, (Element)n));

        readonly List<View> _header = new();
        readonly List<IReadOnlyList<View>> _rows = new();

        public DataGrid()
        {
            Columns = new ObservableCollection<DataGridColumn>();
        }

        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public IList<DataGridColumn> Columns
        {
            get => (IList<DataGridColumn>)GetValue(ColumnsProperty);
            set => SetValue(ColumnsProperty, value);
        }

        public bool UseAutoColumns
        {
            get => (bool)GetValue(UseAutoColumnsProperty);
            set => SetValue(UseAutoColumnsProperty, value);
        }

        public Color SelectionColor
        {
            get => (Color)GetValue(SelectionColorProperty);
            set => SetValue(SelectionColorProperty, value);
        }

        public View EmptyView
        {
            get => (View)GetValue(EmptyViewProperty);
            set => SetValue(EmptyViewProperty, value);
        }

        public IReadOnlyList<View> HeaderViews => _header;
        public IReadOnlyList<IReadOnlyList<View>> Rows => _rows;

        public override IEnumerable<Element> GetVisualChildren()
        {
            foreach (var view in _header)
                yield return view;
            foreach (var row in _rows)
                foreach (var view in row)
                    yield return view;
            if (_rows.Count == 0 && EmptyView is not null)
                yield return EmptyView;
            if (Content is not null)
                yield return Content;
        }

        void Watch(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnCollectionChanged;
            if (oldValue is IEnumerable<DataGridColumn> oldColumns)
                foreach (var column in oldColumns)
                    column.Changed -= Realize;
            if (newValue is IEnumerable<DataGridColumn> newColumns)
                foreach (var column in newColumns)
                    column.Changed += Realize;
            Realize();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender == Columns)
            {
                foreach (DataGridColumn column in e.OldItems ?? Array.Empty<DataGridColumn>())
                    column.Changed -= Realize;
                foreach (DataGridColumn column in e.NewItems ?? Array.Empty<DataGridColumn>())
                    column.Changed += Realize;
            }
            Realize();
        }

        void Realize()
        {
            foreach (var view in _header.Concat(_rows.SelectMany(r => r)))
                RemoveLogicalChild(view);
            _header.Clear();
            _rows.Clear();
            var columns = Columns?.ToList() ?? new List<DataGridColumn>();
            foreach (var column in columns)
            {
                var title = new Label { Text = column.Title };
                AddLogicalChild(title);
                _header.Add(title);
            }
            if (ItemsSource is null)
                return;
            foreach (var item in ItemsSource)
            {
                var row = new List<View>();
                foreach (var column in columns)
                {
                    var cell = CreateCell(column, item);
                    if (cell is null)
                        continue;
                    cell.BindingContext = item;
                    AddLogicalChild(cell);
                    row.Add(cell);
                }
                _rows.Add(row);
            }
        }

        View CreateCell(DataGridColumn column, object item)
        {
            if (column.CellItemTemplate is not null)
                return column.CellItemTemplate.CreateFor(item, this) as View;
            var label = new Label();
            if (column.ValueBinding is not null)
                label.SetBinding(Label.TextProperty, column.ValueBinding);
            return label;
        }
    }
}
