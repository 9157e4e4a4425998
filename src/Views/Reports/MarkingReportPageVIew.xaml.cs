/*
 * Builds a page whose binding context is the view model handed to the constructor, and provides a
 * code-built DataTemplate for one branch report card. The card is a rounded Border around an
 * Expander: the header shows the bound FilialName, and the details grid pairs caption labels with
 * bold right-aligned value labels. The expander can only be used while IsDataLoaded is true.
 * Colours come from application resources through Resource, which yields null when a key or the
 * application is missing.
 */
using CommunityToolkit.Maui.Views;
using galnotix.ViewModels.Reports;

namespace galnotix.Views.Reports;

public partial class MarkingReportPageVIew : ContentPage
{
	/// <summary>
	/// With the default null view model the page starts with no binding context.
	/// </summary>
	public MarkingReportPageVIew(MarkingReportVIewModel viewModel = null)
	{
		BindingContext= viewModel;	
		InitializeComponent();
	}

	private static DataTemplate CreateFilialReportTemplate() => new DataTemplate(() =>
	{
		var header = new Grid
		{
			Padding = 15,
			RowDefinitions = { new RowDefinition(GridLength.Auto) },
			ColumnDefinitions = { new ColumnDefinition(GridLength.Star) }
		};
		var filialName = new Label { FontAttributes = FontAttributes.Bold, FontSize = 16 };
		filialName.SetBinding(Label.TextProperty, "FilialName");
		header.Children.Add(filialName);

		var details = new Grid
		{
			Padding = new Thickness(15, 0, 15, 15),
			RowSpacing = 5,
			ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
		};
		// Ten auto-sized rows: row 0 holds the separator and rows 1 to 9 hold the nine
		// caption/value pairs.
		for (int row = 0; row < 10; row++)
			details.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

		var separator = new BoxView { HeightRequest = 1, Margin = new Thickness(0, 0, 0, 10) };
		separator.SetValue(BoxView.ColorProperty, Resource("Gray500"));
		// No row is set, so the separator stays in row 0 and spans both columns.
		Grid.SetColumnSpan(separator, 2);
		details.Children.Add(separator);

		details.Children.Add(CaptionLabel("Дата актуализации:", 1));
		details.Children.Add(ValueLabel("dateActualRemains", 1));
		details.Children.Add(CaptionLabel("Несписанные маркировки:", 2));
		// N0 groups thousands without decimals, so 1234 shows as "1,234 шт." under a culture that
		// uses commas.
		details.Children.Add(ValueLabel("qntNotDisposeDM", 2, "{0:N0} шт."));
		details.Children.Add(CaptionLabel("Неподтвержденные ДМ:", 3));
		details.Children.Add(ValueLabel("qntNotConfirmedDM", 3, "{0:N0} шт."));
		details.Children.Add(CaptionLabel("Отказные ДМ:", 4));
		details.Children.Add(ValueLabel("qntErrorDM", 4, "{0:N0} шт."));
		details.Children.Add(CaptionLabel("Уведомления поставщиков:", 5));
		details.Children.Add(ValueLabel("qntNotifSupplier", 5, "{0:N0} шт."));
		details.Children.Add(CaptionLabel("Старый неподтвержденный ДМ:", 6));
		details.Children.Add(ValueLabel("minDateNotConfirmedDM", 6));
		details.Children.Add(CaptionLabel("Старый отказанный ДМ:", 7));
		details.Children.Add(ValueLabel("minDateErrorDM", 7));
		details.Children.Add(CaptionLabel("Старое уведомление пост-ка:", 8));
		details.Children.Add(ValueLabel("minDateNotifSupplier", 8));
		details.Children.Add(CaptionLabel("Расхождения:", 9));
		details.Children.Add(ValueLabel("diffDataQnt", 9, "{0:N0} шт."));

		var expander = new Expander { Header = header, Content = details };
		// Disabling the expander until data is loaded keeps the details from being opened early.
		expander.SetBinding(VisualElement.IsEnabledProperty, "IsDataLoaded");

		var border = new Border
		{
			Margin = new Thickness(0, 0, 0, 10),
			StrokeThickness = 1,
			StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 10 },
			Content = expander
		};
		// Primary is used for both light and dark themes, so only the background changes with the
		// theme.
		border.SetAppTheme(Border.StrokeProperty, Resource("Primary"), Resource("Primary"));
		border.SetAppTheme(VisualElement.BackgroundColorProperty, Resource("White"), Resource("Gray950"));
		return border;
	});

	private static object? Resource(string key) =>
		Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value) ? value : null;

	private static Label CaptionLabel(string text, int row)
	{
		var label = new Label { Text = text };
		Grid.SetRow(label, row);
		return label;
	}

	private static Label ValueLabel(string path, int row, string? format = null)
	{
		var label = new Label { FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.End };
		// With a null format the bound value is shown as plain text.
		label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: format));
		Grid.SetRow(label, row);
		Grid.SetColumn(label, 1);
		return label;
	}
}
