/*
 * Builds, in code, the card view for one sales item. A rounded bordered frame holds an expander.
 * Its header shows a name and a total. Its body shows a separator and eight caption/value rows.
 * Colors are looked up through GetColorResource, and every value label is bound by path against
 * the card's binding context. That context must expose the bound property names for the card to
 * show data.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace galnotix.Views.Reports;

public partial class TodaySalesReportPageView : ContentPage
{
	/// <summary>
	/// Returns null when there is no current application, the key is absent, or the stored value is
	/// not a Color; callers assign that null straight to color properties.
	/// </summary>
	private static Color GetColorResource(string key)
	{
		if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object value))
		{
			return value as Color;
		}
		return null;
	}

	private static View LoadSalesItemTemplate()
	{
		Color primary = GetColorResource("Primary");

		Border border = new Border
		{
			Margin = new Thickness(0.0, 0.0, 0.0, 10.0),
			StrokeThickness = 1.0,
			StrokeShape = new RoundRectangle
			{
				CornerRadius = new CornerRadius(10.0)
			}
		};
		// The same primary brush is used for both light and dark themes, so only the background
		// below changes with the theme.
		border.SetAppTheme<Brush>(Border.StrokeProperty, new SolidColorBrush(primary), new SolidColorBrush(primary));
		border.SetAppThemeColor(VisualElement.BackgroundColorProperty, GetColorResource("White"), GetColorResource("Gray950"));

		Expander expander = new Expander();
		// The expander is disabled until the bound IsDataLoaded is true, so the details cannot be
		// opened before the data arrives.
		expander.SetBinding(VisualElement.IsEnabledProperty, "IsDataLoaded");

		Grid header = new Grid
		{
			Padding = new Thickness(15.0)
		};
		header.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
		header.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
		header.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
		header.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));

		Label filialName = new Label
		{
			FontAttributes = FontAttributes.Bold,
			FontSize = 16.0
		};
		filialName.SetBinding(Label.TextProperty, "FilialName");
		// The name spans both columns of row 0. Row 1 holds the caption in column 0 and the
		// right-aligned total in column 1.
		Grid.SetColumnSpan(filialName, 2);
		header.Children.Add(filialName);

		Label totalCaption = new Label
		{
			Text = "Общая сумма:",
			FontSize = 14.0,
			TextColor = GetColorResource("Gray400")
		};
		Grid.SetRow(totalCaption, 1);
		header.Children.Add(totalCaption);

		Label totalValue = new Label
		{
			FontAttributes = FontAttributes.Bold,
			FontSize = 14.0,
			TextColor = primary,
			HorizontalOptions = LayoutOptions.End
		};
		// N1 shows one decimal digit with culture group separators; for example, 1234.56 renders
		// as 1,234.6 under an en-US culture.
		totalValue.SetBinding(Label.TextProperty, new Binding("sumSales", stringFormat: "{0:N1} руб."));
		Grid.SetRow(totalValue, 1);
		Grid.SetColumn(totalValue, 1);
		header.Children.Add(totalValue);

		expander.Header = header;

		Grid details = new Grid
		{
			Padding = new Thickness(15.0, 0.0, 15.0, 15.0),
			RowSpacing = 5.0
		};
		// Nine rows are needed: row 0 holds the separator and rows 1 to 8 hold the detail rows, so
		// adding a detail row means raising this count.
		for (int row = 0; row < 9; row++)
		{
			details.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
		}
		details.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
		details.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));

		BoxView separator = new BoxView
		{
			HeightRequest = 1.0,
			Color = GetColorResource("Gray500"),
			Margin = new Thickness(0.0, 0.0, 0.0, 10.0)
		};
		Grid.SetColumnSpan(separator, 2);
		details.Children.Add(separator);

		AddDetailRow(details, 1, "Общее кол-во чеков:", "qntChecksAll", "{0:N0} шт.", false);
		AddDetailRow(details, 2, "Наличный расчет:", "qntChecksCash", "{0:N0} шт.", false);
		AddDetailRow(details, 3, "Безналичный расчет:", "qntChecksCashless", "{0:N0} шт.", false);
		AddDetailRow(details, 4, "СБП:", "qntChecksFTS", "{0:N0} шт.", false);
		AddDetailRow(details, 5, "Кол-во позиций в чеках:", "qntChecksPosAll", "{0:N0} шт.", false);
		// Only the two money rows for discounts and returns pass true, so they render in red.
		AddDetailRow(details, 6, "Сумма скидок:", "sumDiscount", "{0:N1} руб.", true);
		AddDetailRow(details, 7, "Возвраты (кол-во):", "qntReturnPayer", "{0:N0} шт.", false);
		AddDetailRow(details, 8, "Возвраты (сумма):", "sumReturnPayer", "{0:N1} руб.", true);

		expander.Content = details;
		border.Content = expander;
		return border;
	}

	/// <summary>
	/// Puts a caption in column 0 and a bold, right-aligned bound value in column 1 of the given
	/// row, which must already exist in the grid's row definitions.
	/// </summary>
	private static void AddDetailRow(Grid grid, int row, string caption, string path, string stringFormat, bool isRed)
	{
		Label captionLabel = new Label
		{
			Text = caption
		};
		Grid.SetRow(captionLabel, row);
		grid.Children.Add(captionLabel);

		Label valueLabel = new Label
		{
			FontAttributes = FontAttributes.Bold,
			HorizontalOptions = LayoutOptions.End
		};
		if (isRed)
		{
			valueLabel.TextColor = Colors.Red;
		}
		valueLabel.SetBinding(Label.TextProperty, new Binding(path, stringFormat: stringFormat));
		Grid.SetRow(valueLabel, row);
		Grid.SetColumn(valueLabel, 1);
		grid.Children.Add(valueLabel);
	}
}
