/*
 * Builds a card view in code and binds it to one item's properties. A rounded, theme-colored
 * border holds an expander. The expander header shows the branch name and the month-to-date fact,
 * and its body lists plan and fact amounts. The helper methods resolve colors from application
 * resources and create bold amount labels that share one number format.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Shapes;
using galnotix.ViewModels.Reports;

namespace galnotix.Views.Reports;
public partial class RealizedMarkupReportPageView : ContentPage
{
/// <summary>
/// Formats with one decimal and group separators. For example, 12345.67 renders as 12,345.7 руб.,
/// with separators set by the current culture.
/// </summary>
private const string AmountFormat = "{0:N1} руб.";

private static Color ResourceColor(string key)
{
    // Returns null when there is no running application, the key is missing or the value is not a
    // Color.
    if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value))
        return value as Color;
    return null;
}

/// <summary>
/// Sets column 1, which is Auto width, and end alignment so amounts line up on the right, next to
/// captions in column 0.
/// </summary>
private static Label CreateAmountLabel(string path, int row)
{
    var label = new Label
    {
        FontAttributes = FontAttributes.Bold,
        HorizontalOptions = LayoutOptions.End
    };
    label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: AmountFormat));
    Grid.SetRow(label, row);
    Grid.SetColumn(label, 1);
    return label;
}

private static void AddDetailRow(Grid grid, string caption, string path, int row)
{
    var captionLabel = new Label { Text = caption };
    Grid.SetRow(captionLabel, row);
    grid.Children.Add(captionLabel);
    // The caption has no column set, so it stays in column 0.
    grid.Children.Add(CreateAmountLabel(path, row));
}

private static View CreateMarkupItemTemplate()
{
    var border = new Border
    {
        Margin = new Thickness(0, 0, 0, 10),
        StrokeThickness = 1,
        StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) }
    };
    // Passes the same color for light and dark themes, so the stroke does not change with the
    // theme.
    border.SetAppThemeColor(Border.StrokeProperty, ResourceColor("Primary"), ResourceColor("Primary"));
    border.SetAppThemeColor(VisualElement.BackgroundColorProperty, ResourceColor("White"), ResourceColor("Gray950"));

    var expander = new Expander();
    // The expander cannot be toggled until the bound item reports IsDataLoaded as true.
    expander.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsDataLoaded"));

    var header = new Grid
    {
        Padding = new Thickness(15),
        RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) },
        ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
    };

    var filialLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = 16 };
    filialLabel.SetBinding(Label.TextProperty, new Binding("FilialName"));
    // Spans both columns in row 0 so the name is not squeezed by the Auto amount column.
    Grid.SetColumnSpan(filialLabel, 2);
    header.Children.Add(filialLabel);

    var monthFactCaption = new Label
    {
        Text = "Факт месяц:",
        FontSize = 14,
        TextColor = ResourceColor("Gray400")
    };
    Grid.SetRow(monthFactCaption, 1);
    header.Children.Add(monthFactCaption);

    var monthFactValue = CreateAmountLabel("thisMonthToDateFact", 1);
    monthFactValue.FontSize = 14;
    monthFactValue.TextColor = ResourceColor("Primary");
    header.Children.Add(monthFactValue);

    expander.Header = header;

    var details = new Grid
    {
        Padding = new Thickness(15, 0, 15, 15),
        RowSpacing = 5,
        ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
    };
    // The separator takes row 0 and detail rows use 1 to 6, so the row count must cover those
    // indices.
    for (int i = 0; i < 8; i++)
        details.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

    var separator = new BoxView
    {
        HeightRequest = 1,
        Color = ResourceColor("Gray500"),
        Margin = new Thickness(0, 0, 0, 10)
    };
    Grid.SetColumnSpan(separator, 2);
    details.Children.Add(separator);

    // Each row index must be distinct and within the defined rows, or the labels will overlap.
    AddDetailRow(details, "План на месяц:", "thisMonthToDatePlan", 1);
    AddDetailRow(details, "План неделя:", "thisWeekPlan", 2);
    AddDetailRow(details, "Факт неделя:", "thisWeekFact", 3);
    AddDetailRow(details, "План сегодня:", "todayPlan", 4);
    AddDetailRow(details, "Вчера план:", "yesterdayPlan", 5);
    AddDetailRow(details, "Вчера факт:", "yesterdayFact", 6);

    expander.Content = details;
    border.Content = expander;
    return border;
}
}
