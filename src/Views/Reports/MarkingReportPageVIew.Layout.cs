/*
 * Builds the report page's UI in code, with a panel of buttons for choosing filials and loading
 * data, and an area that shows the bound MarkingItems. In portrait, the items appear as a
 * CollectionView. In landscape, they appear as a scrollable DataGrid. Styles carry
 * orientation-triggered visual states that move grid rows and columns and toggle which of the two
 * views is visible. Colour keys are resolved through FindStaticResource.
 */
using System.Collections.Generic;
using CommunityToolkit.Maui.Converters;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using UraniumUI.Material.Controls;

namespace galnotix.Views.Reports
{
    public partial class MarkingReportPageVIew : ContentPage
    {
        private const string EmptyReportText = "Выберите филиалы и нажмите кнопку Получить данные для отображения результата";

        private MarkingReportPageVIew page;
        private ScrollView scroller;

        /// <summary>
        /// Registers "page" and "scroller" in the name scope and assigns both fields, which is what
        /// the MemberNotNull attributes promise.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.MemberNotNull("page")]
        [System.Diagnostics.CodeAnalysis.MemberNotNull("scroller")]
        private void InitializeComponent()
        {
            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("page", this);
            if (StyleId == null)
                StyleId = "page";

            var rootScroll = new ScrollView();
            var selectionGrid = new Grid();
            var buttonStack = new VerticalStackLayout();
            var dataArea = new Grid();
            var portraitGrid = new Grid();
            var landscapeGrid = new Grid();
            var scrollerView = new ScrollView();
            var dataGrid = new DataGrid();

            nameScope.RegisterName("scroller", scrollerView);
            if (scrollerView.StyleId == null)
                scrollerView.StyleId = "scroller";

            page = this;
            scroller = scrollerView;

            var resources = new ResourceDictionary();
            Resources = resources;

            var listConverter = new IsListNotNullOrEmptyConverter();
            resources.Add("IsListNotNullOrEmptyConverter", listConverter);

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

            Title = "Маркировка";

            rootScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Always;
            rootScroll.VerticalOptions = LayoutOptions.FillAndExpand;

            selectionGrid.Style = selectionGridStyle;
            selectionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            selectionGrid.RowDefinitions.Add(new RowDefinition());

            var loadingOverlay = new ActivityIndicator();
            loadingOverlay.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
            Grid.SetRowSpan(loadingOverlay, 2);
            loadingOverlay.ZIndex = 10;
            loadingOverlay.SetValue(ActivityIndicator.ColorProperty, FindStaticResource("Primary"));
            loadingOverlay.HorizontalOptions = LayoutOptions.Center;
            loadingOverlay.VerticalOptions = LayoutOptions.StartAndExpand;
            loadingOverlay.SetValue(VisualElement.BackgroundProperty, FindStaticResource("Black"));
            loadingOverlay.HeightRequest = 140;
            loadingOverlay.WidthRequest = 2000;
            loadingOverlay.Opacity = 0.5;
            selectionGrid.Children.Add(loadingOverlay);

            buttonStack.Style = buttonStackStyle;

            var selectFilialsButton = new Button
            {
                StyleClass = new List<string> { "FilledButton" },
                Text = "Выбрать филиалы",
                Margin = new Thickness(10)
            };
            selectFilialsButton.SetBinding(Button.CommandProperty, new Binding("Show"));
            selectFilialsButton.SetBinding(Button.CommandParameterProperty, new Binding(".", source: this));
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
            getDataButton.SetBinding(Button.CommandProperty, new Binding("GetReportData"));
            getDataButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("SelectedFilialNames", converter: listConverter));
            buttonStack.Children.Add(getDataButton);

            selectionGrid.Children.Add(buttonStack);

            Grid.SetRow(dataArea, 1);
            dataArea.Style = dataGridStyle;

            portraitGrid.Style = portraitOnlyStyle;

            var itemsList = new CollectionView { Margin = new Thickness(10) };
            itemsList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("MarkingItems"));
            var emptyListLabel = new Label
            {
                Text = EmptyReportText,
                HorizontalTextAlignment = TextAlignment.Center
            };
            var emptyListView = new VerticalStackLayout();
            emptyListView.Children.Add(emptyListLabel);
            itemsList.EmptyView = emptyListView;

            itemsList.ItemTemplate = CreateFilialReportTemplate();

            portraitGrid.Children.Add(itemsList);
            dataArea.Children.Add(portraitGrid);

            landscapeGrid.Style = landscapeOnlyStyle;

            scrollerView.HorizontalScrollBarVisibility = ScrollBarVisibility.Always;
            scrollerView.Orientation = ScrollOrientation.Both;
            scrollerView.VerticalScrollBarVisibility = ScrollBarVisibility.Always;

            dataGrid.SetBinding(DataGrid.ItemsSourceProperty, new Binding("MarkingItems"));
            dataGrid.SetValue(DataGrid.UseAutoColumnsProperty, false);
            dataGrid.Margin = new Thickness(10);
            dataGrid.SetAppTheme<object>(DataGrid.SelectionColorProperty, FindStaticResource("Gray300"), FindStaticResource("Gray900"));

            var emptyGridLabel = new Label { Text = EmptyReportText };
            var emptyGridView = new VerticalStackLayout();
            emptyGridView.Children.Add(emptyGridLabel);
            dataGrid.SetValue(DataGrid.EmptyViewProperty, emptyGridView);

            var columns = (ICollection<DataGridColumn>)dataGrid.GetValue(DataGrid.ColumnsProperty);
            columns.Add(new DataGridColumn
            {
                ValueBinding = new Binding("FilialName"),
                Title = "Филиал"
            });
            columns.Add(new DataGridColumn
            {
                ValueBinding = new Binding("dateActualRemains"),
                Title = "Дата актуализации остатков",
                Width = new GridLength(150)
            });
            columns.Add(new DataGridColumn
            {
                ValueBinding = new Binding("qntNotDisposeDM", stringFormat: "{0:N0}"),
                Title = "Кол-во несписанных маркировок, подготовленных для списания, шт.",
                Width = new GridLength(150)
            });
            columns.Add(new DataGridColumn
            {
                ValueBinding = new Binding("qntNotConfirmedDM", stringFormat: "{0:N0}"),
                Title = "Кол-во накладных с неподтвержденными датаматриксами, шт.",
                Width = new GridLength(150)
            });
            columns.Add(new DataGridColumn
            {
                ValueBinding = new Binding("qntErrorDM", stringFormat: "{0:N0}"),
                Title = "Кол-во накладных с отказанными датаматриксами, шт.",
                Width = new GridLength(150)
            });
            columns.Add(new DataGridColumn
            {
                ValueBinding = new Binding("qntNotifSupplier", stringFormat: "{0:N0}"),
                Title = "Кол-во уведомлений поставщиков, шт.",
                Width = new GridLength(150)
            });
            columns.Add(new DataGridColumn
            {
                ValueBinding = new Binding("minDateNotConfirmedDM"),
                Title = "Дата проведения накладной с самым старым неподтвержденным датаматриксом",
                Width = new GridLength(150)
            });
            columns.Add(new DataGridColumn
            {
                ValueBinding = new Binding("minDateErrorDM"),
                Title = "Дата проведения накладной с самым старым отказанным датаматриксом",
                Width = new GridLength(150)
            });
            columns.Add(new DataGridColumn
            {
                ValueBinding = new Binding("minDateNotifSupplier"),
                Title = "Дата самого старого из уведомлений поставщиков",
                Width = new GridLength(150)
            });
            columns.Add(new DataGridColumn
            {
                ValueBinding = new Binding("diffDataQnt", stringFormat: "{0:N0}"),
                Title = "Кол-во расхождений, шт.",
                Width = new GridLength(150)
            });

            var gridLoadingIndicator = new ActivityIndicator();
            gridLoadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
            gridLoadingIndicator.Margin = new Thickness(40);
            gridLoadingIndicator.ZIndex = 10;
            gridLoadingIndicator.WidthRequest = 40;
            dataGrid.SetValue(Border.ContentProperty, gridLoadingIndicator);

            scrollerView.Content = dataGrid;
            landscapeGrid.Children.Add(scrollerView);
            dataArea.Children.Add(landscapeGrid);
            selectionGrid.Children.Add(dataArea);
            rootScroll.Content = selectionGrid;
            Content = rootScroll;
        }

        private object FindStaticResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return value;
            // The page dictionary holds only styles and the converter, so colour keys such as
            // "Primary" must come from the application or this throws.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }

        private static Setter CreateSetter(BindableProperty property, object value)
        {
            return new Setter { Property = property, Value = value };
        }

        /// <summary>
        /// Each setter array applies only while the display's orientation matches its state's
        /// trigger.
        /// </summary>
        private static Setter CreateOrientationSetter(Setter[] portraitSetters, Setter[] landscapeSetters)
        {
            var group = new VisualStateGroup();
            group.States.Add(CreateOrientationState("Portrait", DisplayOrientation.Portrait, portraitSetters));
            group.States.Add(CreateOrientationState("Landscape", DisplayOrientation.Landscape, landscapeSetters));
            var groups = new VisualStateGroupList();
            groups.Add(group);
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
}
