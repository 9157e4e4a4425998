/*
 * Builds the markup report page in code and binds it to the view model's IsLoading, Show,
 * SelectedFilialNames, GetReportData and MarkupItems. Orientation-triggered styles rearrange it:
 * portrait stacks the buttons above a list, and landscape puts them in a narrow left column beside
 * a scrollable data grid.
 */
using CommunityToolkit.Maui.Converters;
using galnotix.ViewModels.Reports;
using UraniumUI.Material.Controls;

namespace galnotix.Views.Reports;

public partial class RealizedMarkupReportPageView : ContentPage
{
    private const string EmptyReportText = "Выберите филиалы и нажмите кнопку Получить данные для отображения результата";

    /// <summary>
    /// Same as this; passed as the Show command's parameter.
    /// </summary>
    private RealizedMarkupReportPageView page;
    private ScrollView scroller;

    /// <summary>
    /// If building the page throws, the message goes to an alert that is not awaited, and the
    /// binding context stays unset.
    /// </summary>
    public RealizedMarkupReportPageView(RealizedMarkupReportViewModel vm = null)
    {
        try
        {
            InitializeComponent();
            BindingContext = vm;
        }
        catch (Exception ex)
        {
            base.DisplayAlert("Ошибка", ex.Message, "ОК");
        }
    }

    private void InitializeComponent()
    {
        page = this;

        var listNotEmptyConverter = new IsListNotNullOrEmptyConverter();

        var selectionGridStyle = new Style(typeof(Grid));
        selectionGridStyle.Setters.Add(CreateOrientationSetter(
            new[]
            {
                new Setter { Property = Grid.RowDefinitionsProperty, Value = new RowDefinitionCollection(new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star)) },
                new Setter { Property = Grid.ColumnDefinitionsProperty, Value = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star)) }
            },
            new[]
            {
                new Setter { Property = Grid.RowDefinitionsProperty, Value = new RowDefinitionCollection(new RowDefinition(GridLength.Auto)) },
                new Setter { Property = Grid.ColumnDefinitionsProperty, Value = new ColumnDefinitionCollection(new ColumnDefinition(new GridLength(0.4, GridUnitType.Star)), new ColumnDefinition(GridLength.Star)) }
            }));

        var dataGridStyle = new Style(typeof(Grid));
        dataGridStyle.Setters.Add(CreateOrientationSetter(
            new[]
            {
                new Setter { Property = Grid.RowProperty, Value = 1 },
                new Setter { Property = Grid.ColumnProperty, Value = 0 }
            },
            new[]
            {
                new Setter { Property = Grid.RowProperty, Value = 0 },
                new Setter { Property = Grid.ColumnProperty, Value = 1 }
            }));

        var buttonStackStyle = new Style(typeof(VerticalStackLayout));
        buttonStackStyle.Setters.Add(CreateOrientationSetter(
            new[]
            {
                new Setter { Property = Grid.RowProperty, Value = 0 },
                new Setter { Property = Grid.ColumnProperty, Value = 0 }
            },
            new[]
            {
                new Setter { Property = Grid.RowProperty, Value = 0 },
                new Setter { Property = Grid.ColumnProperty, Value = 0 }
            }));

        var portraitOnlyStyle = new Style(typeof(Grid));
        portraitOnlyStyle.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
        portraitOnlyStyle.Setters.Add(CreateOrientationSetter(
            new[] { new Setter { Property = VisualElement.IsVisibleProperty, Value = true } },
            new[] { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }));

        var landscapeOnlyStyle = new Style(typeof(Grid));
        landscapeOnlyStyle.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
        landscapeOnlyStyle.Setters.Add(CreateOrientationSetter(
            new[] { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } },
            new[] { new Setter { Property = VisualElement.IsVisibleProperty, Value = true } }));

        Resources = new ResourceDictionary
        {
            { "IsListNotNullOrEmptyConverter", listNotEmptyConverter },
            { "SelectionGridStyle", selectionGridStyle },
            { "DataGridStyle", dataGridStyle },
            { "ButtonStackStyle", buttonStackStyle },
            { "PortraitOnlyStyle", portraitOnlyStyle },
            { "LandscapeOnlyStyle", landscapeOnlyStyle }
        };

        Title = "Реализованная наценка";

        var rootGrid = new Grid { Style = selectionGridStyle };
        rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        rootGrid.RowDefinitions.Add(new RowDefinition());

        var loadingOverlay = new ActivityIndicator
        {
            ZIndex = 10,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.StartAndExpand,
            HeightRequest = 140,
            WidthRequest = 2000,
            Opacity = 0.5
        };
        loadingOverlay.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
        Grid.SetRowSpan(loadingOverlay, 2);
        loadingOverlay.SetValue(ActivityIndicator.ColorProperty, GetAppResource("Primary"));
        loadingOverlay.SetValue(VisualElement.BackgroundProperty, GetAppResource("Black"));
        rootGrid.Children.Add(loadingOverlay);

        var buttonStack = new VerticalStackLayout { Style = buttonStackStyle };

        var selectFilialsButton = new Button
        {
            StyleClass = new List<string> { "FilledButton" },
            Text = "Выбрать филиалы",
            Margin = new Thickness(10)
        };
        selectFilialsButton.SetBinding(Button.CommandProperty, "Show");
        selectFilialsButton.SetBinding(Button.CommandParameterProperty, new Binding { Source = page });
        buttonStack.Children.Add(selectFilialsButton);

        var selectedCountLabel = new Label { HorizontalOptions = LayoutOptions.Center };
        selectedCountLabel.SetBinding(Label.TextProperty, new Binding("SelectedFilialNames.Count", stringFormat: "Выбрано филиалов: {0}"));
        buttonStack.Children.Add(selectedCountLabel);

        var getDataButton = new Button
        {
            StyleClass = new List<string> { "FilledButton" },
            Text = "Получить данные",
            Margin = new Thickness(10)
        };
        getDataButton.SetBinding(Button.CommandProperty, "GetReportData");
        getDataButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("SelectedFilialNames", converter: listNotEmptyConverter));
        buttonStack.Children.Add(getDataButton);

        rootGrid.Children.Add(buttonStack);

        var resultGrid = new Grid { Style = dataGridStyle };
        Grid.SetRow(resultGrid, 1);

        var portraitGrid = new Grid { Style = portraitOnlyStyle };
        var markupList = new CollectionView { Margin = new Thickness(10) };
        markupList.SetBinding(ItemsView.ItemsSourceProperty, "MarkupItems");
        var listEmptyView = new VerticalStackLayout();
        listEmptyView.Children.Add(new Label
        {
            Text = EmptyReportText,
            HorizontalTextAlignment = TextAlignment.Center
        });
        markupList.EmptyView = listEmptyView;
        markupList.ItemTemplate = new DataTemplate(CreateMarkupItemTemplate);
        portraitGrid.Children.Add(markupList);
        resultGrid.Children.Add(portraitGrid);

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
            WidthRequest = 1200,
            Margin = new Thickness(10)
        };
        dataGrid.SetBinding(DataGrid.ItemsSourceProperty, "MarkupItems");
        dataGrid.SetAppTheme(DataGrid.SelectionColorProperty, GetAppResource("Gray300"), GetAppResource("Gray900"));
        var gridEmptyView = new VerticalStackLayout();
        gridEmptyView.Children.Add(new Label { Text = EmptyReportText });
        dataGrid.EmptyView = gridEmptyView;

        dataGrid.Columns.Add(new DataGridColumn { Title = "Филиал", ValueBinding = new Binding("FilialName") });
        dataGrid.Columns.Add(CreateAmountColumn("план месяц, руб.", "thisMonthToDatePlan"));
        dataGrid.Columns.Add(CreateAmountColumn("факт месяц, руб.", "thisMonthToDateFact"));
        dataGrid.Columns.Add(CreateAmountColumn("план неделя, руб.", "thisWeekPlan"));
        dataGrid.Columns.Add(CreateAmountColumn("факт неделя, руб.", "thisWeekFact"));
        dataGrid.Columns.Add(CreateAmountColumn("план сегодня, руб.", "todayPlan"));
        dataGrid.Columns.Add(CreateAmountColumn("вчера план, руб.", "yesterdayPlan"));
        dataGrid.Columns.Add(CreateAmountColumn("вчера факт, руб.", "yesterdayFact"));

        var gridLoadingIndicator = new ActivityIndicator
        {
            Margin = new Thickness(40),
            ZIndex = 10,
            WidthRequest = 40
        };
        gridLoadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
        dataGrid.SetValue(Border.ContentProperty, gridLoadingIndicator);

        scroller.Content = dataGrid;
        landscapeGrid.Children.Add(scroller);
        resultGrid.Children.Add(landscapeGrid);
        rootGrid.Children.Add(resultGrid);

        Content = new ScrollView
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Always,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Content = rootGrid
        };
    }

    /// <summary>
    /// Packs both orientation states into one VisualStateGroups setter, so a plain Style can switch
    /// layout when the device rotates.
    /// </summary>
    private static Setter CreateOrientationSetter(IEnumerable<Setter> portraitSetters, IEnumerable<Setter> landscapeSetters)
    {
        var group = new VisualStateGroup();
        group.States.Add(CreateOrientationState("Portrait", DisplayOrientation.Portrait, portraitSetters));
        group.States.Add(CreateOrientationState("Landscape", DisplayOrientation.Landscape, landscapeSetters));

        var groups = new VisualStateGroupList();
        groups.Add(group);

        return new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = groups };
    }

    private static VisualState CreateOrientationState(string name, DisplayOrientation orientation, IEnumerable<Setter> setters)
    {
        var state = new VisualState { Name = name };
        state.StateTriggers.Add(new OrientationStateTrigger { Orientation = orientation });
        foreach (var setter in setters)
        {
            state.Setters.Add(setter);
        }
        return state;
    }

    private static DataGridColumn CreateAmountColumn(string title, string path)
    {
        // N1 shows one decimal with group separators, so 1234.56 displays as 1,234.6 in invariant
        // culture.
        return new DataGridColumn
        {
            Title = title,
            ValueBinding = new Binding(path, stringFormat: "{0:N1}")
        };
    }

    private static object GetAppResource(string key)
    {
        // Null when no application exists or the key is absent.
        return Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value) ? value : null;
    }
}
