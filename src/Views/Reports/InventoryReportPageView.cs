/*
 * Builds an inventory report page entirely in code: a control panel (filial selection, a 1–12
 * month stepper and a fetch button) and a results area that binds one InventoryItems collection to
 * two views. Orientation-triggered styles, created first and stored in the page resources,
 * rearrange the grid and make exactly one results view visible. Portrait shows expandable cards
 * built by ItemTemplateLoader, and landscape shows a scrollable DataGrid. Every control binds by
 * path to the page's binding context, so the properties and commands named here must exist on
 * whatever object is assigned there.
 */
using CommunityToolkit.Maui.Converters;
using Microsoft.Maui.Devices;
using UraniumUI.Material.Controls;

namespace galnotix.Views.Reports;

public partial class InventoryReportPageView : ContentPage
{
	private InventoryReportPageView page;
	private ScrollView scroller;

	public InventoryReportPageView()
	{
		// Builds the entire visual tree and assigns page and scroller, so it must run before
		// either field is used.
		InitializeComponent();
	}

	/// <summary>
	/// The MemberNotNull attributes tell the nullability checker that page and scroller are
	/// assigned here, which lets the constructor compile without warnings.
	/// </summary>
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull("page")]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull("scroller")]
	private void InitializeComponent()
	{
		var resources = new ResourceDictionary();
		page = this;
		Resources = resources;

		var listNotEmptyConverter = new IsListNotNullOrEmptyConverter();
		resources.Add("IsListNotNullOrEmptyConverter", listNotEmptyConverter);

		var selectionGridStyle = CreateOrientationStyle(typeof(Grid),
			new[]
			{
				CreateSetter(Grid.RowDefinitionsProperty, new RowDefinitionCollection(new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star))),
				CreateSetter(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star)))
			},
			new[]
			{
				CreateSetter(Grid.RowDefinitionsProperty, new RowDefinitionCollection(new RowDefinition(GridLength.Auto))),
				CreateSetter(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollection(new ColumnDefinition(new GridLength(0.4, GridUnitType.Star)), new ColumnDefinition(GridLength.Star)))
			});
		resources.Add("SelectionGridStyle", selectionGridStyle);

		var dataGridStyle = CreateOrientationStyle(typeof(Grid),
			new[] { CreateSetter(Grid.RowProperty, 1), CreateSetter(Grid.ColumnProperty, 0) },
			new[] { CreateSetter(Grid.RowProperty, 0), CreateSetter(Grid.ColumnProperty, 1) });
		resources.Add("DataGridStyle", dataGridStyle);

		var buttonStackStyle = CreateOrientationStyle(typeof(VerticalStackLayout),
			new[] { CreateSetter(Grid.RowProperty, 0), CreateSetter(Grid.ColumnProperty, 0) },
			new[] { CreateSetter(Grid.RowProperty, 0), CreateSetter(Grid.ColumnProperty, 0) });
		resources.Add("ButtonStackStyle", buttonStackStyle);

		var portraitOnlyStyle = CreateOrientationStyle(typeof(Grid),
			new[] { CreateSetter(VisualElement.IsVisibleProperty, true) },
			new[] { CreateSetter(VisualElement.IsVisibleProperty, false) },
			CreateSetter(VisualElement.IsVisibleProperty, false));
		resources.Add("PortraitOnlyStyle", portraitOnlyStyle);

		var landscapeOnlyStyle = CreateOrientationStyle(typeof(Grid),
			new[] { CreateSetter(VisualElement.IsVisibleProperty, false) },
			new[] { CreateSetter(VisualElement.IsVisibleProperty, true) },
			CreateSetter(VisualElement.IsVisibleProperty, false));
		resources.Add("LandscapeOnlyStyle", landscapeOnlyStyle);

		Title = "Товарные запасы";

		var mainGrid = new Grid { Style = selectionGridStyle };
		mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
		mainGrid.RowDefinitions.Add(new RowDefinition());

		var loadingIndicator = new ActivityIndicator();
		loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
		loadingIndicator.ZIndex = 10;
		loadingIndicator.SetValue(ActivityIndicator.ColorProperty, FindAppResource("Primary"));
		loadingIndicator.HorizontalOptions = LayoutOptions.Center;
		loadingIndicator.VerticalOptions = LayoutOptions.CenterAndExpand;
		loadingIndicator.SetValue(VisualElement.BackgroundProperty, FindAppResource("Black"));
		loadingIndicator.HeightRequest = 180d;
		loadingIndicator.WidthRequest = 2000d;
		loadingIndicator.Opacity = 0.5d;
		mainGrid.Children.Add(loadingIndicator);

		var buttonStack = new VerticalStackLayout { Style = buttonStackStyle };

		var filialSelectionButton = new Button
		{
			StyleClass = new List<string>(1) { "FilledButton" },
			Text = "Выбрать филиалы",
			Margin = new Thickness(10d)
		};
		filialSelectionButton.SetBinding(Button.CommandProperty, new Binding("Show"));
		filialSelectionButton.SetBinding(Button.CommandParameterProperty, new Binding(".", source: this));
		buttonStack.Children.Add(filialSelectionButton);

		var selectedFilialLabel = new Label();
		selectedFilialLabel.SetBinding(Label.TextProperty, new Binding("SelectedFilialNames.Count", stringFormat: "Выбрано филиалов: {0}"));
		selectedFilialLabel.HorizontalOptions = LayoutOptions.Center;
		buttonStack.Children.Add(selectedFilialLabel);

		var monthCountStack = new VerticalStackLayout { Margin = new Thickness(10d, 0d) };

		var monthCountLabel = new Label();
		monthCountLabel.SetBinding(Label.TextProperty, new Binding("MonthCount", stringFormat: "Количество месяцев до истечения срока годности: {0}"));
		monthCountLabel.HorizontalOptions = LayoutOptions.Center;
		monthCountStack.Children.Add(monthCountLabel);

		var stepper = new Stepper
		{
			Maximum = 12d,
			Minimum = 1d,
			Increment = 1d
		};
		stepper.SetBinding(Stepper.ValueProperty, new Binding("MonthCount", BindingMode.TwoWay));
		stepper.HorizontalOptions = LayoutOptions.Center;
		Grid.SetColumn(stepper, 1);
		monthCountStack.Children.Add(stepper);
		buttonStack.Children.Add(monthCountStack);

		var getDataButton = new Button
		{
			StyleClass = new List<string>(1) { "FilledButton" },
			Text = "Получить данные",
			Margin = new Thickness(10d)
		};
		getDataButton.SetBinding(Button.CommandProperty, new Binding("GetReportData"));
		getDataButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("SelectedFilialNames", converter: listNotEmptyConverter));
		buttonStack.Children.Add(getDataButton);
		mainGrid.Children.Add(buttonStack);

		var dataArea = new Grid { Style = dataGridStyle };
		Grid.SetRow(dataArea, 1);

		var portraitArea = new Grid { Style = portraitOnlyStyle };

		var collectionView = new CollectionView();
		collectionView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("InventoryItems"));
		collectionView.Margin = new Thickness(10d);

		var collectionEmptyView = new VerticalStackLayout();
		collectionEmptyView.Children.Add(new Label
		{
			Text = "Выберите филиалы и нажмите кнопку Получить данные для отображения результата",
			HorizontalTextAlignment = TextAlignment.Center
		});
		collectionView.EmptyView = collectionEmptyView;

		var itemTemplateLoader = new ItemTemplateLoader { root = this };
		collectionView.ItemTemplate = new DataTemplate(itemTemplateLoader.LoadDataTemplate);
		portraitArea.Children.Add(collectionView);
		dataArea.Children.Add(portraitArea);

		var landscapeArea = new Grid { Style = landscapeOnlyStyle };

		scroller = new ScrollView
		{
			HorizontalScrollBarVisibility = ScrollBarVisibility.Always,
			Orientation = ScrollOrientation.Both,
			VerticalScrollBarVisibility = ScrollBarVisibility.Always
		};

		var dataGrid = new DataGrid();
		dataGrid.SetBinding(DataGrid.ItemsSourceProperty, new Binding("InventoryItems"));
		dataGrid.UseAutoColumns = false;
		dataGrid.Margin = new Thickness(10d);
		dataGrid.SetAppTheme(DataGrid.SelectionColorProperty, FindAppResource("Gray300"), FindAppResource("Gray900"));

		var dataGridEmptyView = new VerticalStackLayout();
		dataGridEmptyView.Children.Add(new Label
		{
			Text = "Выберите филиалы и нажмите кнопку Получить данные для отображения результата"
		});
		dataGrid.EmptyView = dataGridEmptyView;

		dataGrid.Columns.Add(CreateColumn("Филиал", "FilialName", null, null));
		dataGrid.Columns.Add(CreateColumn("Тип аптеки", "typePharmacy", null, null));
		dataGrid.Columns.Add(CreateColumn("Кол-во нехватки ЛС из обязательного ассортимента, шт.", "qntNeedAssort", "{0:N0}", 150d));
		dataGrid.Columns.Add(CreateColumn("Кол-во партий с превышением цены для ЖВ, шт.", "qntExcessPriceJV", "{0:N0}", 150d));
		dataGrid.Columns.Add(CreateColumn("Кол-во забрак. партий в упаковках (на которые не было реакции пользователей), шт.", "uQntBrak", "{0:N0}", 200d));
		dataGrid.Columns.Add(CreateColumn("Кол-во упаковок с истекающим сроком годности, шт.", "uQntExpiringSrokG", "{0:N0}", 150d));
		dataGrid.Columns.Add(CreateColumn("Розн. стоимость партий с истекающим сроком годности в упаковках, руб.", "sumRoznExpiringSrokG", "{0:N1}", 150d));
		dataGrid.Columns.Add(CreateColumn("Кол-во упаковок с истекшим сроком годности, шт.", "uQntExpiredSrokG", "{0:N0}", 150d));
		dataGrid.Columns.Add(CreateColumn("Розн. стоимость партий с истекшим сроком годности в упаковках, руб.", "sumRoznExpiredSrokG", "{0:N1}", 150d));

		var dataGridLoadingIndicator = new ActivityIndicator();
		dataGridLoadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
		dataGridLoadingIndicator.Margin = new Thickness(40d);
		dataGridLoadingIndicator.ZIndex = 10;
		dataGridLoadingIndicator.WidthRequest = 40d;
		dataGrid.SetValue(Border.ContentProperty, dataGridLoadingIndicator);

		scroller.Content = dataGrid;
		landscapeArea.Children.Add(scroller);
		dataArea.Children.Add(landscapeArea);
		mainGrid.Children.Add(dataArea);

		Content = new ScrollView
		{
			VerticalScrollBarVisibility = ScrollBarVisibility.Always,
			VerticalOptions = LayoutOptions.FillAndExpand,
			Content = mainGrid
		};
	}

	/// <summary>
	/// Yields null only when there is no current Application; callers cast the result with "as
	/// Color", so a value of another type also becomes null.
	/// </summary>
	private static object? FindAppResource(string key) => Application.Current?.Resources[key];

	private static Setter CreateSetter(BindableProperty property, object value) => new Setter { Property = property, Value = value };

	/// <summary>
	/// Base setters apply in every state, and the two orientation states override them. For
	/// example, PortraitOnlyStyle hides the grid by default, then the Portrait state shows it and
	/// the Landscape state hides it.
	/// </summary>
	private static Style CreateOrientationStyle(Type targetType, Setter[] portraitSetters, Setter[] landscapeSetters, params Setter[] baseSetters)
	{
		var style = new Style(targetType);
		foreach (var setter in baseSetters)
		{
			style.Setters.Add(setter);
		}

		var orientationGroup = new VisualStateGroup();
		orientationGroup.States.Add(CreateOrientationState("Portrait", DisplayOrientation.Portrait, portraitSetters));
		orientationGroup.States.Add(CreateOrientationState("Landscape", DisplayOrientation.Landscape, landscapeSetters));

		var groups = new VisualStateGroupList { orientationGroup };
		// Attaching the state groups through a setter gives each element that uses the style its
		// own orientation states.
		style.Setters.Add(CreateSetter(VisualStateManager.VisualStateGroupsProperty, groups));
		return style;
	}

	private static VisualState CreateOrientationState(string name, DisplayOrientation orientation, Setter[] setters)
	{
		var state = new VisualState { Name = name };
		// The state becomes active only while the device orientation matches the given value.
		state.StateTriggers.Add(new OrientationStateTrigger { Orientation = orientation });
		foreach (var setter in setters)
		{
			state.Setters.Add(setter);
		}
		return state;
	}

	/// <summary>
	/// A null width keeps the column's default sizing, while a value such as 150 becomes an
	/// absolute GridLength of 150.
	/// </summary>
	private static DataGridColumn CreateColumn(string title, string path, string? stringFormat, double? width)
	{
		var column = new DataGridColumn
		{
			ValueBinding = new Binding(path, stringFormat: stringFormat),
			Title = title
		};
		if (width.HasValue)
		{
			column.Width = new GridLength(width.Value);
		}
		return column;
	}

	/// <summary>
	/// Supplies the factory for the portrait CollectionView template, so each LoadDataTemplate call
	/// creates a fresh card for one item.
	/// </summary>
	private class ItemTemplateLoader
	{
		public InventoryReportPageView root;

		public object LoadDataTemplate()
		{
			var primary = FindAppResource("Primary") as Color;

			var border = new Border
			{
				Margin = new Thickness(0d, 0d, 0d, 10d),
				StrokeThickness = 1d,
				StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(10d) }
			};
			// The same primary brush is passed for both the light and the dark theme, so the
			// stroke does not change with the theme.
			border.SetAppTheme<Brush>(Border.StrokeProperty, new SolidColorBrush(primary), new SolidColorBrush(primary));
			border.SetAppThemeColor(VisualElement.BackgroundColorProperty, FindAppResource("White") as Color, FindAppResource("Gray950") as Color);

			var expander = new Expander();
			// The binding resolves against the item, so each card can expand only when that item's
			// IsDataLoaded is true.
			expander.SetBinding(VisualElement.IsEnabledProperty, "IsDataLoaded");

			var header = new Grid { Padding = new Thickness(15d) };
			header.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
			header.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
			header.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
			header.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));

			var filialName = new Label { FontAttributes = FontAttributes.Bold, FontSize = 16d };
			filialName.SetBinding(Label.TextProperty, "FilialName");
			Grid.SetColumnSpan(filialName, 2);
			header.Children.Add(filialName);

			var typeCaption = new Label { Text = "Тип аптеки:", FontSize = 14d, TextColor = FindAppResource("Gray400") as Color };
			Grid.SetRow(typeCaption, 1);
			header.Children.Add(typeCaption);

			var typeValue = new Label { FontAttributes = FontAttributes.Bold, FontSize = 14d, TextColor = primary, HorizontalOptions = LayoutOptions.End };
			typeValue.SetBinding(Label.TextProperty, "typePharmacy");
			Grid.SetRow(typeValue, 1);
			Grid.SetColumn(typeValue, 1);
			header.Children.Add(typeValue);

			expander.Header = header;

			var details = new Grid { Padding = new Thickness(15d, 0d, 15d, 15d), RowSpacing = 5d };
			// Row 0 holds the separator and rows 1–7 hold the seven detail rows added below.
			for (int row = 0; row < 8; row++)
			{
				details.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
			}
			details.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
			details.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));

			var separator = new BoxView { HeightRequest = 1d, Color = FindAppResource("Gray500") as Color, Margin = new Thickness(0d, 0d, 0d, 10d) };
			Grid.SetColumnSpan(separator, 2);
			details.Children.Add(separator);

			AddDetailRow(details, 1, "Нехватка обяз. ассортимента:", "qntNeedAssort", "{0:N0} шт.");
			AddDetailRow(details, 2, "Превышение цены ЖВ:", "qntExcessPriceJV", "{0:N0} шт.");
			AddDetailRow(details, 3, "Забракованные партии:", "uQntBrak", "{0:N0} шт.");
			AddDetailRow(details, 4, "Истекающий срок годности:", "uQntExpiringSrokG", "{0:N0} шт.");
			AddDetailRow(details, 5, "Стоимость с истекающим сроком:", "sumRoznExpiringSrokG", "{0:N1} руб.");
			AddDetailRow(details, 6, "Истекший срок годности:", "uQntExpiredSrokG", "{0:N0} шт.");
			AddDetailRow(details, 7, "Стоимость с истекшим сроком:", "sumRoznExpiredSrokG", "{0:N1} руб.");

			expander.Content = details;
			border.Content = expander;
			return border;
		}

		/// <summary>
		/// Puts the caption in column 0 and the bold value, right-aligned, in column 1. The format
		/// appends the unit, so a value of 1234 with "{0:N0} шт." displays as "1,234 шт." under a
		/// culture whose group separator is a comma.
		/// </summary>
		private static void AddDetailRow(Grid grid, int row, string caption, string path, string stringFormat)
		{
			var captionLabel = new Label { Text = caption };
			Grid.SetRow(captionLabel, row);
			grid.Children.Add(captionLabel);

			var valueLabel = new Label { FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.End };
			valueLabel.SetBinding(Label.TextProperty, new Binding(path, stringFormat: stringFormat));
			Grid.SetRow(valueLabel, row);
			Grid.SetColumn(valueLabel, 1);
			grid.Children.Add(valueLabel);
		}
	}
}
