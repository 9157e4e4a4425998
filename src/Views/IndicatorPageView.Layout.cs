/*
 * Builds the indicator page in code: nine tap recognizers, each bound to its own Tapped handler,
 * and a three-by-three grid of tiles made by CreateTile, one recognizer per tile. Tile colours,
 * shadow and icon font come from application resources.
 */
using galnotix.Services;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using UraniumUI.Layouts;

namespace galnotix.Views;

public partial class IndicatorPageView : ContentPage
{
    /// <summary>
    /// Each recognizer is attached to exactly one tile, so tapping a tile runs only that tile's
    /// handler.
    /// </summary>
    private TapGestureRecognizer RevenueReport;
    private TapGestureRecognizer RealizedMarkup;
    private TapGestureRecognizer InventoryReport;
    private TapGestureRecognizer PersonalOrders;
    private TapGestureRecognizer ReceiptsReport;
    private TapGestureRecognizer CashiersReport;
    private TapGestureRecognizer TodaySalesReport;
    private TapGestureRecognizer MarkingReport;
    private TapGestureRecognizer ChangesInInventoryReport;

    /// <summary>
    /// The grid's three columns share the width equally, and its rows are fixed at 150 units. The
    /// nine (row, column) pairs cover cells 0 to 2 each way.
    /// </summary>
    private void InitializeComponent()
    {
        RevenueReport = new TapGestureRecognizer();
        RevenueReport.Tapped += RevenueReport_Tapped;
        RealizedMarkup = new TapGestureRecognizer();
        RealizedMarkup.Tapped += RealizedMarkup_Tapped;
        InventoryReport = new TapGestureRecognizer();
        InventoryReport.Tapped += InventoryReport_Tapped;
        PersonalOrders = new TapGestureRecognizer();
        PersonalOrders.Tapped += PersonalOrders_Tapped;
        ReceiptsReport = new TapGestureRecognizer();
        ReceiptsReport.Tapped += ReceiptsReport_Tapped;
        CashiersReport = new TapGestureRecognizer();
        CashiersReport.Tapped += CashiersReport_Tapped;
        TodaySalesReport = new TapGestureRecognizer();
        TodaySalesReport.Tapped += TodaySalesReport_Tapped;
        MarkingReport = new TapGestureRecognizer();
        MarkingReport.Tapped += MarkingReport_Tapped;
        ChangesInInventoryReport = new TapGestureRecognizer();
        ChangesInInventoryReport.Tapped += ChangesInInventoryReport_Tapped;

        Title = "Индикаторная панель";

        var tiles = new GridLayout
        {
            Margin = new Thickness(10),
            ColumnSpacing = 10,
            RowSpacing = 10
        };
        tiles.SetValue(GridLayout.ColumnCountProperty, 3);
        tiles.SetValue(GridLayout.RowCountProperty, 3);
        tiles.SetValue(GridLayout.ColumnGridLengthProperty, GridLength.Star);
        tiles.SetValue(GridLayout.RowGridLengthProperty, new GridLength(150));

        tiles.Children.Add(CreateTile(0, 0, "\uF17E", "Выручка", RevenueReport));
        tiles.Children.Add(CreateTile(0, 1, "\uE8B7", "Реализованная наценка", RealizedMarkup));
        tiles.Children.Add(CreateTile(0, 2, "\uF86C", "Товарные запасы", InventoryReport));
        tiles.Children.Add(CreateTile(1, 0, "\uE7B3", "Персональные заказы", PersonalOrders));
        tiles.Children.Add(CreateTile(1, 1, "\uE227", "Приходы", ReceiptsReport));
        tiles.Children.Add(CreateTile(1, 2, "\uEA1D", "Кассиры", CashiersReport));
        tiles.Children.Add(CreateTile(2, 0, "\uF876", "Продажи сегодня", TodaySalesReport));
        tiles.Children.Add(CreateTile(2, 1, "\uF552", "Маркировка", MarkingReport));
        tiles.Children.Add(CreateTile(2, 2, "\uE1D1", "Изменение товарного запаса", ChangesInInventoryReport));

        var root = new Grid
        {
            VerticalOptions = LayoutOptions.CenterAndExpand
        };
        root.Children.Add(tiles);

        Content = root;
    }

    private static Border CreateTile(int row, int column, string glyph, string text, TapGestureRecognizer tapGesture)
    {
        // Throws if a resource key is missing or holds another type.
        var resources = Application.Current!.Resources;
        var primary = (Color)resources["Primary"];
        var gray100 = (Color)resources["Gray100"];
        var gray950 = (Color)resources["Gray950"];
        var white = (Color)resources["White"];

        var icon = new Image
        {
            WidthRequest = 50,
            HeightRequest = 50,
            Source = new FontImageSource
            {
                Glyph = glyph,
                FontFamily = "MaterialSharp",
                Color = primary
            }
        };

        var caption = new Label
        {
            Text = text,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center
        };

        var border = new Border
        {
            Shadow = (Shadow)resources["CommonShadow"],
            StrokeShape = new Rectangle { RadiusX = 10, RadiusY = 10 },
            Content = new VerticalStackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = { icon, caption }
            }
        };
        // Light theme gets a Gray100 stroke on White; dark theme gets a Primary stroke on Gray950.
        border.SetAppTheme<Brush>(Border.StrokeProperty, gray100, primary);
        border.SetAppThemeColor(VisualElement.BackgroundColorProperty, white, gray950);
        // These attached values place the tile in its grid cell.
        Grid.SetRow(border, row);
        Grid.SetColumn(border, column);
        border.GestureRecognizers.Add(tapGesture);

        return border;
    }
}
