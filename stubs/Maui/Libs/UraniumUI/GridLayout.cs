// Stand-in for UraniumUI (headless, see README): GridLayout, a Grid with the count/length properties the app sets.
namespace UraniumUI.Layouts
{
    /// <summary>
    /// Only stores the counts and lengths and does not place children into cells from them, as
    /// UraniumUI's GridLayout does, so layout stays that of a plain Grid.
    /// </summary>
    public class GridLayout : Grid
    {
        public static readonly BindableProperty ColumnCountProperty = BindableProperty.Create(nameof(ColumnCount), typeof(int), typeof(GridLayout), 2);
        public static readonly BindableProperty RowCountProperty = BindableProperty.Create(nameof(RowCount), typeof(int), typeof(GridLayout), 0);
        public static readonly BindableProperty ColumnGridLengthProperty = BindableProperty.Create(nameof(ColumnGridLength), typeof(GridLength), typeof(GridLayout), GridLength.Star);
        public static readonly BindableProperty RowGridLengthProperty = BindableProperty.Create(nameof(RowGridLength), typeof(GridLength), typeof(GridLayout), GridLength.Auto);

        public int ColumnCount { get => (int)GetValue(ColumnCountProperty); set => SetValue(ColumnCountProperty, value); }
        public int RowCount { get => (int)GetValue(RowCountProperty); set => SetValue(RowCountProperty, value); }
        public GridLength ColumnGridLength { get => (GridLength)GetValue(ColumnGridLengthProperty); set => SetValue(ColumnGridLengthProperty, value); }
        public GridLength RowGridLength { get => (GridLength)GetValue(RowGridLengthProperty); set => SetValue(RowGridLengthProperty, value); }
    }
}
