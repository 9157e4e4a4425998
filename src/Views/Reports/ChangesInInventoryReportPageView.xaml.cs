/*
 * Builds the report page entirely in code: a panel of buttons and numeric fields bound to the
 * binding context, plus a report area showing the same item list as a card list in portrait and as
 * a wide column grid in landscape. Portrait and landscape layouts swap through styles that assign
 * orientation-triggered visual states.
 */
using CommunityToolkit.Maui.Converters;
using galnotix.ViewModels;
using galnotix.ViewModels.Reports;
using Microsoft.Maui.Devices;
using UraniumUI.Material.Controls;

namespace galnotix.Views.Reports;

public partial class ChangesInInventoryReportPageView : ContentPage
{
	private const string EmptyReportText = "Выберите филиалы и нажмите кнопку Получить данные для отображения результата";

	/// <summary>
	/// Holds this page so the filial button can pass it as its command parameter.
	/// </summary>
	private ChangesInInventoryReportPageView page;
	private ScrollView scroller;

	private void InitializeComponent()
	{
		page = this;

		var listConverter = new IsListNotNullOrEmptyConverter();

		var selectionGridStyle = new Style(typeof(Grid));
		selectionGridStyle.Setters.Add(CreateOrientationSetter(
			new[]
			{
				CreateSetter(Grid.RowDefinitionsProperty, new RowDefinitionCollection(new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star))),
				CreateSetter(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star)))
			},
			new[]
			{
				CreateSetter(Grid.RowDefinitionsProperty, new RowDefinitionCollection(new RowDefinition(GridLength.Auto))),
				CreateSetter(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollection(new ColumnDefinition(new GridLength(0.4, GridUnitType.Star)), new ColumnDefinition(GridLength.Star)))
			}));

		var dataGridStyle = new Style(typeof(Grid));
		dataGridStyle.Setters.Add(CreateOrientationSetter(
			new[] { CreateSetter(Grid.RowProperty, 1), CreateSetter(Grid.ColumnProperty, 0) },
			new[] { CreateSetter(Grid.RowProperty, 0), CreateSetter(Grid.ColumnProperty, 1) }));

		var buttonStackStyle = new Style(typeof(VerticalStackLayout));
		buttonStackStyle.Setters.Add(CreateOrientationSetter(
			new[] { CreateSetter(Grid.RowProperty, 0), CreateSetter(Grid.ColumnProperty, 0) },
			new[] { CreateSetter(Grid.RowProperty, 0), CreateSetter(Grid.ColumnProperty, 0) }));

		var portraitOnlyStyle = new Style(typeof(Grid));
		portraitOnlyStyle.Setters.Add(CreateSetter(VisualElement.IsVisibleProperty, false));
		portraitOnlyStyle.Setters.Add(CreateOrientationSetter(
			new[] { CreateSetter(VisualElement.IsVisibleProperty, true) },
			new[] { CreateSetter(VisualElement.IsVisibleProperty, false) }));

		var landscapeOnlyStyle = new Style(typeof(Grid));
		landscapeOnlyStyle.Setters.Add(CreateSetter(VisualElement.IsVisibleProperty, false));
		landscapeOnlyStyle.Setters.Add(CreateOrientationSetter(
			new[] { CreateSetter(VisualElement.IsVisibleProperty, false) },
			new[] { CreateSetter(VisualElement.IsVisibleProperty, true) }));

		Resources = new ResourceDictionary();
		Resources.Add("IsListNotNullOrEmptyConverter", listConverter);
		Resources.Add("SelectionGridStyle", selectionGridStyle);
		Resources.Add("DataGridStyle", dataGridStyle);
		Resources.Add("ButtonStackStyle", buttonStackStyle);
		Resources.Add("PortraitOnlyStyle", portraitOnlyStyle);
		Resources.Add("LandscapeOnlyStyle", landscapeOnlyStyle);

		Title = "Изменения товарного запаса";

		var pageScroll = new ScrollView
		{
			VerticalScrollBarVisibility = ScrollBarVisibility.Always,
			VerticalOptions = LayoutOptions.FillAndExpand
		};

		var selectionGrid = new Grid { Style = selectionGridStyle };
		selectionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
		selectionGrid.RowDefinitions.Add(new RowDefinition());

		var pageLoadingIndicator = new ActivityIndicator
		{
			ZIndex = 10,
			HorizontalOptions = LayoutOptions.Center,
			VerticalOptions = LayoutOptions.CenterAndExpand,
			HeightRequest = 310d,
			WidthRequest = 2000d,
			Opacity = 0.5
		};
		pageLoadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
		pageLoadingIndicator.SetValue(ActivityIndicator.ColorProperty, FindAppResource("Primary"));
		pageLoadingIndicator.SetValue(VisualElement.BackgroundProperty, FindAppResource("Black"));
		selectionGrid.Children.Add(pageLoadingIndicator);

		var buttonStack = new VerticalStackLayout { Style = buttonStackStyle };

		var selectFilialsButton = new Button
		{
			StyleClass = new List<string> { "FilledButton" },
			Text = "Выбрать филиалы",
			Margin = new Thickness(10d)
		};
		selectFilialsButton.SetBinding(Button.CommandProperty, "Show");
		selectFilialsButton.SetBinding(Button.CommandParameterProperty, new Binding(".", source: page));
		buttonStack.Children.Add(selectFilialsButton);

		var selectedFilialsLabel = new Label { HorizontalOptions = LayoutOptions.Center };
		selectedFilialsLabel.SetBinding(Label.TextProperty, new Binding("SelectedFilialNames.Count", stringFormat: "Выбрано филиалов: {0}"));
		buttonStack.Children.Add(selectedFilialsLabel);

		var daysNoMoveField = new TextField
		{
			Title = "Количество дней для фиксации товара без движения",
			Padding = new Thickness(10d, 10d, 10d, 0d),
			Keyboard = Keyboard.Numeric
		};
		daysNoMoveField.SetBinding(TextField.TextProperty, new Binding("DaysNoMove", BindingMode.TwoWay));
		daysNoMoveField.SetValue(InputField.BorderColorProperty, FindAppResource("Primary"));
		buttonStack.Children.Add(daysNoMoveField);

		var daysForBalanceField = new TextField
		{
			Title = "Количество дней для расчета нормы остатка",
			Padding = new Thickness(10d, 10d, 10d, 0d),
			Keyboard = Keyboard.Numeric
		};
		daysForBalanceField.SetBinding(TextField.TextProperty, new Binding("DaysForBalanceRemains", BindingMode.TwoWay));
		daysForBalanceField.SetValue(InputField.BorderColorProperty, FindAppResource("Primary"));
		buttonStack.Children.Add(daysForBalanceField);

		var getDataButton = new Button
		{
			StyleClass = new List<string> { "FilledButton" },
			Text = "Получить данные",
			Margin = new Thickness(10d)
		};
		getDataButton.SetBinding(Button.CommandProperty, "GetReportData");
		getDataButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("SelectedFilialNames", converter: listConverter));
		buttonStack.Children.Add(getDataButton);

		selectionGrid.Children.Add(buttonStack);

		var reportGrid = new Grid { Style = dataGridStyle };
		Grid.SetRow(reportGrid, 1);

		var portraitGrid = new Grid { Style = portraitOnlyStyle };
		var itemsView = new CollectionView { Margin = new Thickness(10d) };
		itemsView.SetBinding(ItemsView.ItemsSourceProperty, "ChangesInInventoryItems");
		var itemsEmptyView = new VerticalStackLayout();
		itemsEmptyView.Children.Add(new Label
		{
			Text = EmptyReportText,
			HorizontalTextAlignment = TextAlignment.Center
		});
		itemsView.EmptyView = itemsEmptyView;
		itemsView.ItemTemplate = LoadDataTemplate();
		portraitGrid.Children.Add(itemsView);
		reportGrid.Children.Add(portraitGrid);

		var landscapeGrid = new Grid { Style = landscapeOnlyStyle };
		scroller = new ScrollView
		{
			HorizontalScrollBarVisibility = ScrollBarVisibility.Always,
			Orientation = ScrollOrientation.Both,
			VerticalScrollBarVisibility = ScrollBarVisibility.Always
		};

		var dataGrid = new DataGrid
		{
			UseAutoColumns = false,
			Margin = new Thickness(10d)
		};
		dataGrid.SetBinding(DataGrid.ItemsSourceProperty, "ChangesInInventoryItems");
		dataGrid.SetAppTheme(DataGrid.SelectionColorProperty, FindAppResource("Gray300"), FindAppResource("Gray900"));
		var gridEmptyView = new VerticalStackLayout();
		gridEmptyView.Children.Add(new Label { Text = EmptyReportText });
		dataGrid.EmptyView = gridEmptyView;

		AddColumn(dataGrid, "FilialName", null, "Филиал", null);
		AddColumn(dataGrid, "week4All", "{0:N1}", "Снижение товарного запаса за последние 4 недели, руб.", 200d);
		AddColumn(dataGrid, "week1", "{0:N1}", "Снижение товарного запаса за 1 из 4 недель, руб.", 200d);
		AddColumn(dataGrid, "week2", "{0:N1}", "Снижение товарного запаса за 2 из 4 недель, руб.", 200d);
		AddColumn(dataGrid, "week3", "{0:N1}", "Снижение товарного запаса за 3 из 4 недель, руб.", 200d);
		AddColumn(dataGrid, "week4", "{0:N1}", "Снижение товарного запаса за 4 из 4 недель, руб.", 200d);
		AddColumn(dataGrid, "uQntNoMove", "{0:N0}", "Кол-во упаковок товаров без движения, шт.", 150d);
		AddColumn(dataGrid, "sumRoznNoMove", "{0:N1}", "Розн. стоимость товаров без движения, руб.", 150d);
		AddColumn(dataGrid, "uQntBalanceRemains", "{0:N0}", "Кол-во товаров с превышением нормы остатков, шт.", 150d);
		AddColumn(dataGrid, "sumRoznuQntBalanceRemains", "{0:N1}", "Розн. стоимость товаров с превышением нормы остатков, руб.", 150d);

		var autoOrderColumn = new DataGridColumn
		{
			Title = "Признак использования автозаказа на филиале",
			Width = new GridLength(220d),
			CellItemTemplate = new DataTemplate(LoadAutoOrderCellTemplate)
		};
		dataGrid.Columns.Add(autoOrderColumn);

		AddColumn(dataGrid, "oborotRozn", "{0:N1}", "Сумма продаж в розничных ценах", 150d);
		AddColumn(dataGrid, "ostRoznForBegin", "{0:N1}", "Остаток в начале", 150d);
		AddColumn(dataGrid, "ostRoznForEnd", "{0:N1}", "Остаток в конце", 150d);
		AddColumn(dataGrid, "TKOday", "{0:N0}", "Оборачиваемость в днях", 200d);

		var marketingColumn = new DataGridColumn
		{
			Title = "Признак принадлежности филиала к маркетингу АСНА, Созвездие, ПроАптека и т.д. и к программе АСНА, Созвездие, ПроАптека и т.д. бездефектурное наличие",
			Width = new GridLength(250d),
			CellItemTemplate = new DataTemplate(LoadMarketingCellTemplate)
		};
		dataGrid.Columns.Add(marketingColumn);

		AddColumn(dataGrid, "surplusuQntASNA_BDN_Need", "{0:N0}", "Излишки по упаковкам (излишки определяются по уходимости), относящиеся к программе АСНА, Созвездие, ПроАптека и т.д.", 250d);
		AddColumn(dataGrid, "surplusSumRoznASNA_BDN_Need", "{0:N1}", "Излишки по розничным ценам, относящиеся к программе АСНА, Созвездие, ПроАптека и т.д. ", 250d);

		var gridLoadingIndicator = new ActivityIndicator
		{
			Margin = new Thickness(40d),
			ZIndex = 10,
			WidthRequest = 40d
		};
		gridLoadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
		dataGrid.SetValue(Border.ContentProperty, gridLoadingIndicator);

		scroller.Content = dataGrid;
		landscapeGrid.Children.Add(scroller);
		reportGrid.Children.Add(landscapeGrid);
		selectionGrid.Children.Add(reportGrid);

		pageScroll.Content = selectionGrid;
		Content = pageScroll;
	}

	private static void AddColumn(DataGrid dataGrid, string path, string stringFormat, string title, double? width)
	{
		var column = new DataGridColumn
		{
			ValueBinding = new Binding(path, stringFormat: stringFormat),
			Title = title
		};
		// Without a width, the column keeps the grid's default width.
		if (width.HasValue)
		{
			column.Width = new GridLength(width.Value);
		}
		dataGrid.Columns.Add(column);
	}

	private static Setter CreateSetter(BindableProperty property, object value)
	{
		return new Setter { Property = property, Value = value };
	}

	private static Setter CreateOrientationSetter(Setter[] portraitSetters, Setter[] landscapeSetters)
	{
		// Both states share one group, so only one orientation's setters apply at a time.
		var group = new VisualStateGroup();
		group.States.Add(CreateOrientationState("Portrait", DisplayOrientation.Portrait, portraitSetters));
		group.States.Add(CreateOrientationState("Landscape", DisplayOrientation.Landscape, landscapeSetters));
		var groups = new VisualStateGroupList { group };
		return CreateSetter(VisualStateManager.VisualStateGroupsProperty, groups);
	}

	private static VisualState CreateOrientationState(string name, DisplayOrientation orientation, Setter[] setters)
	{
		var state = new VisualState { Name = name };
		state.StateTriggers.Add(new OrientationStateTrigger { Orientation = orientation });
		foreach (var setter in setters)
		{
			state.Setters.Add(setter);
		}
		return state;
	}

	private static object FindAppResource(string key)
	{
		// Yields null when there is no application or the key is missing.
		return Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value) ? value : null;
	}
}
