/*
 * Builds the cashier statistics report page in code, with no markup. It registers
 * orientation-driven styles, then adds a selection panel bound to the view model's Show and
 * GetReportData commands and its DateStart/DateEnd, plus a report area. The CashiersItems
 * collection feeds both an expandable card list, shown in portrait, and a scrollable data grid,
 * shown in landscape. Visibility and layout switch through visual states driven by orientation
 * triggers.
 */
using CommunityToolkit.Maui.Converters;
using galnotix.ViewModels.Reports;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using System.Collections.Generic;
using UraniumUI.Material.Controls;

namespace galnotix.Views.Reports;

public partial class CashierStatisticsReportPageView : ContentPage
{
    /// <summary>
    /// Holds this page and serves as the source of the Show command's parameter, so the view model
    /// receives the page itself.
    /// </summary>
    private CashierStatisticsReportPageView page;
    private ScrollView scroller;

    /// <summary>
    /// When viewModel is null, BindingContext stays null and every binding on the page resolves
    /// nothing.
    /// </summary>
    public CashierStatisticsReportPageView(CashierStatiscticsReportViewModel viewModel = null)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    /// <summary>
    /// Builds the styles before the controls that use them. In portrait the selection grid stacks
    /// the buttons over the report in rows Auto and Star. In landscape it places them side by side
    /// in columns 0.4* and 1*, and the report host moves to row 0, column 1. The get-data button
    /// stays disabled until SelectedFilialNames is non-empty.
    /// </summary>
    private void InitializeComponent()
    {
        page = this;

        var resources = new ResourceDictionary();
        Resources = resources;

        var isListNotNullOrEmptyConverter = new IsListNotNullOrEmptyConverter();
        resources.Add("IsListNotNullOrEmptyConverter", isListNotNullOrEmptyConverter);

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
        resources.Add("SelectionGridStyle", selectionGridStyle);

        var dataGridStyle = new Style(typeof(Grid));
        dataGridStyle.Setters.Add(CreateOrientationSetter(
            new[] { CreateSetter(Grid.RowProperty, 1), CreateSetter(Grid.ColumnProperty, 0) },
            new[] { CreateSetter(Grid.RowProperty, 0), CreateSetter(Grid.ColumnProperty, 1) }));
        resources.Add("DataGridStyle", dataGridStyle);

        var buttonStackStyle = new Style(typeof(VerticalStackLayout));
        buttonStackStyle.Setters.Add(CreateOrientationSetter(
            new[] { CreateSetter(Grid.RowProperty, 0), CreateSetter(Grid.ColumnProperty, 0) },
            new[] { CreateSetter(Grid.RowProperty, 0), CreateSetter(Grid.ColumnProperty, 0) }));
        resources.Add("ButtonStackStyle", buttonStackStyle);

        var portraitOnlyStyle = new Style(typeof(Grid));
        portraitOnlyStyle.Setters.Add(CreateSetter(VisualElement.IsVisibleProperty, false));
        portraitOnlyStyle.Setters.Add(CreateOrientationSetter(
            new[] { CreateSetter(VisualElement.IsVisibleProperty, true) },
            new[] { CreateSetter(VisualElement.IsVisibleProperty, false) }));
        resources.Add("PortraitOnlyStyle", portraitOnlyStyle);

        var landscapeOnlyStyle = new Style(typeof(Grid));
        landscapeOnlyStyle.Setters.Add(CreateSetter(VisualElement.IsVisibleProperty, false));
        landscapeOnlyStyle.Setters.Add(CreateOrientationSetter(
            new[] { CreateSetter(VisualElement.IsVisibleProperty, false) },
            new[] { CreateSetter(VisualElement.IsVisibleProperty, true) }));
        resources.Add("LandscapeOnlyStyle", landscapeOnlyStyle);

        Title = "Кассиры";

        var selectionGrid = new Grid
        {
            Style = selectionGridStyle,
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition() }
        };

        var overlayIndicator = new ActivityIndicator
        {
            ZIndex = 10,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            HeightRequest = 290,
            WidthRequest = 2000,
            Opacity = 0.5
        };
        overlayIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
        overlayIndicator.SetValue(ActivityIndicator.ColorProperty, FindResource("Primary"));
        overlayIndicator.SetValue(VisualElement.BackgroundProperty, FindResource("Black"));
        selectionGrid.Children.Add(overlayIndicator);

        var buttonStack = new VerticalStackLayout { Style = buttonStackStyle };

        var selectFilialsButton = new Button
        {
            StyleClass = new List<string> { "FilledButton" },
            Text = "Выбрать филиалы",
            Margin = new Thickness(10)
        };
        selectFilialsButton.SetBinding(Button.CommandProperty, new Binding("Show"));
        selectFilialsButton.SetBinding(Button.CommandParameterProperty, new Binding(".", source: page));
        buttonStack.Children.Add(selectFilialsButton);

        var selectedCountLabel = new Label { HorizontalOptions = LayoutOptions.Center };
        selectedCountLabel.SetBinding(Label.TextProperty, new Binding("SelectedFilialNames.Count", stringFormat: "Выбрано филиалов: {0}"));
        buttonStack.Children.Add(selectedCountLabel);

        var dateStartField = new DatePickerField { Title = "Дата начала" };
        dateStartField.SetBinding(DatePickerField.DateProperty, new Binding("DateStart", BindingMode.TwoWay));
        dateStartField.Padding = new Thickness(10, 10, 10, 0);
        dateStartField.SetValue(InputField.BorderColorProperty, FindResource("Primary"));
        buttonStack.Children.Add(dateStartField);

        var dateEndField = new DatePickerField { Title = "Дата окончания" };
        dateEndField.SetBinding(DatePickerField.DateProperty, new Binding("DateEnd", BindingMode.TwoWay));
        dateEndField.Padding = new Thickness(10, 10, 10, 0);
        dateEndField.SetValue(InputField.BorderColorProperty, FindResource("Primary"));
        buttonStack.Children.Add(dateEndField);

        var getDataButton = new Button
        {
            StyleClass = new List<string> { "FilledButton" },
            Text = "Получить данные",
            Margin = new Thickness(10)
        };
        getDataButton.SetBinding(Button.CommandProperty, new Binding("GetReportData"));
        getDataButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("SelectedFilialNames", converter: isListNotNullOrEmptyConverter));
        buttonStack.Children.Add(getDataButton);

        selectionGrid.Children.Add(buttonStack);

        var reportHost = new Grid { Style = dataGridStyle };
        Grid.SetRow(reportHost, 1);

        var portraitGrid = new Grid { Style = portraitOnlyStyle };
        var cashiersList = new CollectionView
        {
            Margin = new Thickness(10),
            EmptyView = new VerticalStackLayout
            {
                new Label
                {
                    Text = "Выберите филиалы и нажмите кнопку Получить данные для отображения результата",
                    HorizontalTextAlignment = TextAlignment.Center
                }
            },
            ItemTemplate = new DataTemplate(CreateCashierItemView)
        };
        cashiersList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("CashiersItems"));
        portraitGrid.Children.Add(cashiersList);
        reportHost.Children.Add(portraitGrid);

        var landscapeGrid = new Grid { Style = landscapeOnlyStyle };

        var dataGrid = new DataGrid
        {
            UseAutoColumns = false,
            Margin = new Thickness(10)
        };
        dataGrid.SetBinding(DataGrid.ItemsSourceProperty, new Binding("CashiersItems"));
        dataGrid.SetAppThemeColor(DataGrid.SelectionColorProperty, (Color)FindResource("Gray300"), (Color)FindResource("Gray900"));
        dataGrid.EmptyView = new VerticalStackLayout
        {
            new Label { Text = "Выберите филиалы и нажмите кнопку Получить данные для отображения результата" }
        };

        dataGrid.Columns.Add(new DataGridColumn { ValueBinding = new Binding("FilialName"), Title = "Филиал" });
        dataGrid.Columns.Add(new DataGridColumn { ValueBinding = new Binding("UserName"), Title = "ФИО пользователя" });
        dataGrid.Columns.Add(new DataGridColumn
        {
            Title = "Средний чек, руб.",
            CellItemTemplate = new DataTemplate(CreateAverageCheckCellView)
        });
        dataGrid.Columns.Add(new DataGridColumn
        {
            Title = "Выручка, руб.",
            Width = new GridLength(150),
            CellItemTemplate = new DataTemplate(CreateRevenueCellView)
        });
        dataGrid.Columns.Add(new DataGridColumn
        {
            Title = "Среднее кол-во позиций в чеке, шт.",
            Width = new GridLength(150),
            CellItemTemplate = new DataTemplate(CreateAverageItemsCountCellView)
        });
        dataGrid.Columns.Add(new DataGridColumn
        {
            Title = "Суммарный бонус за период, руб.",
            Width = new GridLength(150),
            CellItemTemplate = new DataTemplate(CreateBonusCellView)
        });

        var gridIndicator = new ActivityIndicator
        {
            Margin = new Thickness(40),
            ZIndex = 10,
            WidthRequest = 40
        };
        gridIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
        dataGrid.SetValue(Border.ContentProperty, gridIndicator);

        scroller = new ScrollView
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Always,
            Orientation = ScrollOrientation.Both,
            VerticalScrollBarVisibility = ScrollBarVisibility.Always,
            Content = dataGrid
        };

        landscapeGrid.Children.Add(scroller);
        reportHost.Children.Add(landscapeGrid);
        selectionGrid.Children.Add(reportHost);

        Content = new ScrollView
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Always,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Content = selectionGrid
        };
    }

    /// <summary>
    /// Builds one card per cashier. The expander is disabled until the item's IsDataLoaded is true.
    /// The header shows the branch, the user name and the revenue, and the details list four
    /// figures under a separator.
    /// </summary>
    private View CreateCashierItemView()
    {
        var primary = FindResource("Primary") as Color;

        var border = new Border
        {
            Margin = new Thickness(0, 0, 0, 10),
            StrokeThickness = 1,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(10) }
        };
        // Passes the same Primary brush for light and dark themes, so only the background changes
        // with the theme.
        border.SetAppTheme<Brush>(Border.StrokeProperty, new SolidColorBrush(primary), new SolidColorBrush(primary));
        border.SetAppThemeColor(VisualElement.BackgroundColorProperty, FindResource("White") as Color, FindResource("Gray950") as Color);

        var expander = new Expander();
        expander.SetBinding(VisualElement.IsEnabledProperty, "IsDataLoaded");

        var header = new Grid
        {
            Padding = new Thickness(15),
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) },
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
        };
        var filialName = new Label { FontAttributes = FontAttributes.Bold, FontSize = 16 };
        filialName.SetBinding(Label.TextProperty, "FilialName");
        Grid.SetColumnSpan(filialName, 2);
        header.Children.Add(filialName);

        var userName = new Label { FontSize = 14, TextColor = FindResource("Gray400") as Color };
        userName.SetBinding(Label.TextProperty, "UserName");
        Grid.SetRow(userName, 1);
        header.Children.Add(userName);

        var cashSum = new Label { FontAttributes = FontAttributes.Bold, FontSize = 14, TextColor = primary, HorizontalOptions = LayoutOptions.End };
        cashSum.SetBinding(Label.TextProperty, new Binding("CashSum", stringFormat: "{0:N1} руб."));
        Grid.SetRow(cashSum, 1);
        Grid.SetColumn(cashSum, 1);
        header.Children.Add(cashSum);
        expander.Header = header;

        var details = new Grid
        {
            Padding = new Thickness(15, 0, 15, 15),
            RowSpacing = 5,
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
        };
        // Creates five rows: row 0 holds the separator and rows 1 to 4 hold the detail rows.
        // Adding a fifth detail row would also need this count raised.
        for (int row = 0; row < 5; row++)
            details.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

        var separator = new BoxView { HeightRequest = 1, Color = FindResource("Gray500") as Color, Margin = new Thickness(0, 0, 0, 10) };
        Grid.SetColumnSpan(separator, 2);
        details.Children.Add(separator);

        AddDetailRow(details, 1, "Средний чек:", "AverageCheck", "{0:N1} руб.");
        AddDetailRow(details, 2, "Выручка:", "CashSum", "{0:N1} руб.");
        AddDetailRow(details, 3, "Среднее кол-во позиций в чеке:", "AverageCheckPos", "{0:N1} шт.");
        AddDetailRow(details, 4, "Суммарный бонус за период:", "SumCumulativeTotal", "{0:N1} руб.");

        expander.Content = details;
        border.Content = expander;
        return border;
    }

    /// <summary>
    /// Puts the caption in column 0 and a bold, right-aligned value in column 1 of the given row.
    /// The path resolves against the cashier item bound to the card.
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

    /// <summary>
    /// Formats the value with one decimal and no unit, because the column titles carry the units.
    /// For example, 12.34 is shown as "12.3", with the separator set by the current culture.
    /// </summary>
    private static View CreateCellView(string path)
    {
        var label = new Label { VerticalOptions = LayoutOptions.Center };
        label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: "{0:N1}"));
        return label;
    }

    /// <summary>
    /// Parameterless wrappers let each column's DataTemplate factory bind a different property.
    /// </summary>
    private static View CreateAverageCheckCellView() => CreateCellView("AverageCheck");

    private static View CreateRevenueCellView() => CreateCellView("CashSum");

    private static View CreateAverageItemsCountCellView() => CreateCellView("AverageCheckPos");

    private static View CreateBonusCellView() => CreateCellView("SumCumulativeTotal");

    /// <summary>
    /// Searches the page dictionary first and falls back to the application's resources. A key
    /// missing from both makes the application dictionary indexer throw.
    /// </summary>
    private object FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        return Application.Current.Resources[key];
    }

    private static Setter CreateSetter(BindableProperty property, object value)
    {
        return new Setter { Property = property, Value = value };
    }

    /// <summary>
    /// Wraps the portrait and landscape states in one group and assigns it through a style setter.
    /// Each element given the style then switches between the two sets of setters as the device
    /// rotates.
    /// </summary>
    private static Setter CreateOrientationSetter(Setter[] portraitSetters, Setter[] landscapeSetters)
    {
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
            state.Setters.Add(setter);
        return state;
    }
}
