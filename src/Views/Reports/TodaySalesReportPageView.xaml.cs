/*
 * Builds the "Продажи сегодня" report page in code and binds it to the binding context's commands
 * and TodaySalesItems. Both a portrait card list and a landscape scrollable table are created.
 * Orientation-triggered styles switch which one is visible and how the grid is laid out.
 */
using System.Collections.Generic;
using CommunityToolkit.Maui.Converters;
using Microsoft.Maui.Devices;
using UraniumUI.Material.Controls;

namespace galnotix.Views.Reports {
    /// <summary>
    /// Страница с отчетом Продажи сегодня
    /// </summary>
    public partial class TodaySalesReportPageView : ContentPage {
        private TodaySalesReportPageView page;
        private ScrollView scroller;

        public TodaySalesReportPageView() {
            InitializeComponent();
        }

        private void InitializeComponent() {
            page = this;

            var isListNotNullOrEmptyConverter = new IsListNotNullOrEmptyConverter();
            Resources.Add("IsListNotNullOrEmptyConverter", isListNotNullOrEmptyConverter);

            var selectionGridStyle = new Style(typeof(Grid));
            selectionGridStyle.Setters.Add(CreateOrientationSetter(
                new[] {
                    new Setter { Property = Grid.RowDefinitionsProperty, Value = new RowDefinitionCollection(new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star)) },
                    new Setter { Property = Grid.ColumnDefinitionsProperty, Value = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star)) }
                },
                new[] {
                    new Setter { Property = Grid.RowDefinitionsProperty, Value = new RowDefinitionCollection(new RowDefinition(GridLength.Auto)) },
                    new Setter { Property = Grid.ColumnDefinitionsProperty, Value = new ColumnDefinitionCollection(new ColumnDefinition(new GridLength(0.4, GridUnitType.Star)), new ColumnDefinition(GridLength.Star)) }
                }));
            Resources.Add("SelectionGridStyle", selectionGridStyle);

            var dataGridStyle = new Style(typeof(Grid));
            dataGridStyle.Setters.Add(CreateOrientationSetter(
                new[] {
                    new Setter { Property = Grid.RowProperty, Value = 1 },
                    new Setter { Property = Grid.ColumnProperty, Value = 0 }
                },
                new[] {
                    new Setter { Property = Grid.RowProperty, Value = 0 },
                    new Setter { Property = Grid.ColumnProperty, Value = 1 }
                }));
            Resources.Add("DataGridStyle", dataGridStyle);

            var buttonStackStyle = new Style(typeof(VerticalStackLayout));
            buttonStackStyle.Setters.Add(CreateOrientationSetter(
                new[] {
                    new Setter { Property = Grid.RowProperty, Value = 0 },
                    new Setter { Property = Grid.ColumnProperty, Value = 0 }
                },
                new[] {
                    new Setter { Property = Grid.RowProperty, Value = 0 },
                    new Setter { Property = Grid.ColumnProperty, Value = 0 }
                }));
            Resources.Add("ButtonStackStyle", buttonStackStyle);

            var portraitOnlyStyle = new Style(typeof(Grid));
            portraitOnlyStyle.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            portraitOnlyStyle.Setters.Add(CreateOrientationSetter(
                new[] { new Setter { Property = VisualElement.IsVisibleProperty, Value = true } },
                new[] { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }));
            Resources.Add("PortraitOnlyStyle", portraitOnlyStyle);

            var landscapeOnlyStyle = new Style(typeof(Grid));
            landscapeOnlyStyle.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            landscapeOnlyStyle.Setters.Add(CreateOrientationSetter(
                new[] { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } },
                new[] { new Setter { Property = VisualElement.IsVisibleProperty, Value = true } }));
            Resources.Add("LandscapeOnlyStyle", landscapeOnlyStyle);

            Title = "Продажи сегодня";

            // Индикатор загрузки поверх всей страницы
            var pageLoadingIndicator = new ActivityIndicator {
                ZIndex = 10,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = 140,
                WidthRequest = 2000,
                Opacity = 0.5
            };
            pageLoadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
            Grid.SetRowSpan(pageLoadingIndicator, 2);
            pageLoadingIndicator.SetValue(ActivityIndicator.ColorProperty, GetStaticResource("Primary"));
            pageLoadingIndicator.SetValue(VisualElement.BackgroundProperty, GetStaticResource("Black"));

            // Кнопки выбора филиалов и получения данных
            var selectFilialsButton = new Button {
                StyleClass = new List<string> { "FilledButton" },
                Text = "Выбрать филиалы",
                Margin = new Thickness(10)
            };
            selectFilialsButton.SetBinding(Button.CommandProperty, new Binding("Show"));
            selectFilialsButton.SetBinding(Button.CommandParameterProperty, new Binding(".", source: this));

            var selectedFilialsLabel = new Label { HorizontalOptions = LayoutOptions.Center };
            selectedFilialsLabel.SetBinding(Label.TextProperty, new Binding("SelectedFilialNames.Count", stringFormat: "Выбрано филиалов: {0}"));

            var getReportDataButton = new Button {
                StyleClass = new List<string> { "FilledButton" },
                Text = "Получить данные",
                Margin = new Thickness(10)
            };
            getReportDataButton.SetBinding(Button.CommandProperty, new Binding("GetReportData"));
            getReportDataButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("SelectedFilialNames", converter: isListNotNullOrEmptyConverter));

            var buttonStack = new VerticalStackLayout { Style = buttonStackStyle };
            buttonStack.Children.Add(selectFilialsButton);
            buttonStack.Children.Add(selectedFilialsLabel);
            buttonStack.Children.Add(getReportDataButton);

            // Портретная ориентация: список карточек
            var collectionEmptyView = new VerticalStackLayout();
            collectionEmptyView.Children.Add(new Label {
                Text = "Выберите филиалы и нажмите кнопку Получить данные для отображения результата",
                HorizontalTextAlignment = TextAlignment.Center
            });

            var salesCollectionView = new CollectionView {
                Margin = new Thickness(10),
                EmptyView = collectionEmptyView,
                ItemTemplate = new DataTemplate(LoadSalesItemTemplate)
            };
            salesCollectionView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("TodaySalesItems"));

            var portraitGrid = new Grid { Style = portraitOnlyStyle };
            portraitGrid.Children.Add(salesCollectionView);

            // Альбомная ориентация: таблица
            var dataGridEmptyView = new VerticalStackLayout();
            dataGridEmptyView.Children.Add(new Label {
                Text = "Выберите филиалы и нажмите кнопку Получить данные для отображения результата"
            });

            var salesDataGrid = new DataGrid {
                UseAutoColumns = false,
                Margin = new Thickness(10),
                EmptyView = dataGridEmptyView
            };
            salesDataGrid.SetBinding(DataGrid.ItemsSourceProperty, new Binding("TodaySalesItems"));
            salesDataGrid.SetAppTheme(DataGrid.SelectionColorProperty, GetStaticResource("Gray300"), GetStaticResource("Gray900"));

            salesDataGrid.Columns.Add(new DataGridColumn { Title = "Филиал", ValueBinding = new Binding("FilialName") });
            salesDataGrid.Columns.Add(new DataGridColumn { Title = "Общее кол-во чеков, шт.", ValueBinding = new Binding("qntChecksAll", stringFormat: "{0:N0}"), Width = new GridLength(100) });
            salesDataGrid.Columns.Add(new DataGridColumn { Title = "Кол-во чеков с наличным расчетом, шт.", ValueBinding = new Binding("qntChecksCash", stringFormat: "{0:N0}"), Width = new GridLength(150) });
            salesDataGrid.Columns.Add(new DataGridColumn { Title = "Кол-во чеков с безналичным расчетом, шт.", ValueBinding = new Binding("qntChecksCashless", stringFormat: "{0:N0}"), Width = new GridLength(150) });
            salesDataGrid.Columns.Add(new DataGridColumn { Title = "Кол-во чеков с системой быстрых платежей (СБП), шт.", ValueBinding = new Binding("qntChecksFTS", stringFormat: "{0:N0}"), Width = new GridLength(150) });
            salesDataGrid.Columns.Add(new DataGridColumn { Title = "Общая сумма продаж, руб.", ValueBinding = new Binding("sumSales", stringFormat: "{0:N1}"), Width = new GridLength(150) });
            salesDataGrid.Columns.Add(new DataGridColumn { Title = "Общее кол-во позиций в чеках, шт.", ValueBinding = new Binding("qntChecksPosAll", stringFormat: "{0:N0}"), Width = new GridLength(150) });
            salesDataGrid.Columns.Add(new DataGridColumn { Title = "Сумма скидок, руб.", ValueBinding = new Binding("sumDiscount", stringFormat: "{0:N1}"), Width = new GridLength(150) });
            salesDataGrid.Columns.Add(new DataGridColumn { Title = "Кол-во возвратов покупателей, шт.", ValueBinding = new Binding("qntReturnPayer", stringFormat: "{0:N0}"), Width = new GridLength(150) });
            salesDataGrid.Columns.Add(new DataGridColumn { Title = "Общая сумма в возвратах покупателей, руб.", ValueBinding = new Binding("sumReturnPayer", stringFormat: "{0:N1}"), Width = new GridLength(150) });

            var dataGridLoadingIndicator = new ActivityIndicator {
                Margin = new Thickness(40),
                ZIndex = 10,
                WidthRequest = 40
            };
            dataGridLoadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
            salesDataGrid.Content = dataGridLoadingIndicator;

            scroller = new ScrollView {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Always,
                Orientation = ScrollOrientation.Both,
                VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                Content = salesDataGrid
            };

            var landscapeGrid = new Grid { Style = landscapeOnlyStyle };
            landscapeGrid.Children.Add(scroller);

            var dataGridContainer = new Grid { Style = dataGridStyle };
            Grid.SetRow(dataGridContainer, 1);
            dataGridContainer.Children.Add(portraitGrid);
            dataGridContainer.Children.Add(landscapeGrid);

            var selectionGrid = new Grid { Style = selectionGridStyle };
            selectionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            selectionGrid.RowDefinitions.Add(new RowDefinition());
            selectionGrid.Children.Add(pageLoadingIndicator);
            selectionGrid.Children.Add(buttonStack);
            selectionGrid.Children.Add(dataGridContainer);

            Content = new ScrollView {
                VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = selectionGrid
            };
        }

        /// <summary>
        /// Ищет ресурс сначала на странице, затем в ресурсах приложения
        /// </summary>
        private object GetStaticResource(string key) {
            // Page resources are checked first, so keys added in InitializeComponent take
            // precedence over application ones. Null is returned when neither has the key.
            if (Resources.TryGetValue(key, out var pageValue)) {
                return pageValue;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue)) {
                return appValue;
            }
            return null;
        }

        /// <summary>
        /// Groups both orientation states into one VisualStateGroups setter, so a Style can change
        /// its other setters when the device rotates.
        /// </summary>
        private static Setter CreateOrientationSetter(Setter[] portraitSetters, Setter[] landscapeSetters) {
            var group = new VisualStateGroup();
            group.States.Add(CreateOrientationState("Portrait", DisplayOrientation.Portrait, portraitSetters));
            group.States.Add(CreateOrientationState("Landscape", DisplayOrientation.Landscape, landscapeSetters));
            return new Setter {
                Property = VisualStateManager.VisualStateGroupsProperty,
                Value = new VisualStateGroupList { group }
            };
        }

        private static VisualState CreateOrientationState(string name, DisplayOrientation orientation, Setter[] setters) {
            var state = new VisualState { Name = name };
            // The trigger activates this state only while the display orientation matches.
            state.StateTriggers.Add(new OrientationStateTrigger { Orientation = orientation });
            foreach (var setter in setters) {
                state.Setters.Add(setter);
            }
            return state;
        }
    }
}
