/*
 * Builds the main page's visual tree in code: a header with a menu button, four tappable tiles in
 * a two-by-two grid, a dimming overlay, and a slide-in side menu with two setting switches, three
 * action buttons and a footer showing today's date. Controls that the other half of the class
 * reads later are kept in fields, and their event handlers are attached here. Colors, styles and
 * the tile shadow come from application resources through Resource<T>, so those keys must exist
 * before the page is constructed. Small factory methods build the tiles, dividers, setting rows
 * and menu buttons, and give each one light and dark theme colors.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Rectangle = Microsoft.Maui.Controls.Shapes.Rectangle;

namespace galnotix;

public partial class MainPage : ContentPage
{
    /// <summary>
    /// These fields are assigned only in InitializeComponent, which the constructor runs first, so
    /// handlers such as CheckAuth can rely on them.
    /// </summary>
    private Border IndicatorFrame = null!;
    private Frame Overlay = null!;
    private Grid Flyout = null!;
    private Switch ContinuousScanSwitch = null!;
    private Switch AutoUpdateSwitch = null!;
    private Button AuthorizeBtn = null!;
    private Button CheckUpdatesBtn = null!;
    private Button ExportDraftsBtn = null!;

    /// <summary>
    /// The dictionary indexer throws when the key is missing, and the cast throws when the stored
    /// value has a different type.
    /// </summary>
    private static T Resource<T>(string key) => (T)Application.Current!.Resources[key];

    /// <summary>
    /// The root has an auto-sized header row and two equal rows by two equal columns, and the tiles
    /// fill rows 1 and 2. The Flyout starts at TranslationX -400, equal to its width, so it is
    /// fully off-screen until ShowFlyout slides it to 0. The Overlay is added before the Flyout, so
    /// the menu draws above the dimmed layer. The date footer binds once to DateTime.Now, so it
    /// shows the date when the page was built.
    /// </summary>
    private void InitializeComponent()
    {
        var root = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(), new RowDefinition() },
            ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition() }
        };

        // Кнопка открытия бокового меню
        var menuButton = new Button
        {
            Text = "☰",
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
            CornerRadius = 0,
            HorizontalOptions = LayoutOptions.Start,
            WidthRequest = 50
        };
        menuButton.SetAppThemeColor(Button.TextColorProperty, Colors.White, Resource<Color>("IconColor"));
        menuButton.SetAppThemeColor(VisualElement.BackgroundColorProperty, Resource<Color>("IconBackgroundLightColor"), Resource<Color>("IconBackgroundDarkColor"));
        menuButton.Clicked += ShowFlyout;

        var menuTitle = new Label
        {
            Style = Resource<Style>("SubHeadline"),
            Text = "Меню",
            FontSize = 18,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(menuTitle, 1);

        var header = new Border
        {
            WidthRequest = 150,
            HorizontalOptions = LayoutOptions.Start,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(20) },
            Content = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition() },
                Children = { menuButton, menuTitle }
            }
        };
        root.Children.Add(header);

        // Плитки разделов
        root.Children.Add(CreateTile("ok_icon.png", "Инвентаризация", new Thickness(20, 70, 0, 0), 1, 0, FrameTapped));
        root.Children.Add(CreateTile("box_icon.png", "Места хранения", new Thickness(0, 70, 20, 0), 1, 1, StorageTapped));
        root.Children.Add(CreateTile("document_icon.png", "Приемка накладных", new Thickness(20, -70, 0, 20), 2, 0, DocumentTapped));
        IndicatorFrame = CreateTile("indicator_icon.png", "Индикаторная панель", new Thickness(0, -70, 20, 20), 2, 1, IndicatorTapped);
        root.Children.Add(IndicatorFrame);

        // Затемняющая подложка под меню
        Overlay = new Frame
        {
            IsVisible = false,
            BorderColor = Colors.Transparent,
            WidthRequest = 900,
            Opacity = 0.5
        };
        Grid.SetRow(Overlay, 0);
        Grid.SetRowSpan(Overlay, 2);
        Overlay.SetAppThemeColor(VisualElement.BackgroundColorProperty, null!, Resource<Color>("Black"));
        var overlayTap = new TapGestureRecognizer();
        overlayTap.Tapped += OnOverlayTap;
        Overlay.GestureRecognizers.Add(overlayTap);
        root.Children.Add(Overlay);

        // Боковое меню
        Flyout = new Grid
        {
            WidthRequest = 400,
            HorizontalOptions = LayoutOptions.Start,
            TranslationX = -400,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            }
        };
        Grid.SetRow(Flyout, 1);
        Grid.SetRowSpan(Flyout, 2);
        Flyout.SetAppThemeColor(VisualElement.BackgroundColorProperty, Resource<Color>("White"), Resource<Color>("Black"));

        var brandTitle = new Label
        {
            Text = "МЕДИНФО",
            TextColor = Colors.White,
            FontAttributes = FontAttributes.Bold,
            FontSize = 18,
            HorizontalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 0, 0, 15),
            VerticalOptions = LayoutOptions.End
        };
        Grid.SetRow(brandTitle, 1);

        var brand = new Grid
        {
            HeightRequest = 170,
            Background = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 1),
                GradientStops =
                {
                    new GradientStop(Resource<Color>("Primary"), 0f),
                    new GradientStop(Resource<Color>("PrimaryDark"), 1f)
                }
            },
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) },
            Children =
            {
                new Border
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 25, 0, 10),
                    BackgroundColor = Colors.White,
                    StrokeThickness = 0,
                    StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(40) },
                    Content = new Image
                    {
                        Source = ImageSource.FromFile("kfs.png"),
                        Aspect = Aspect.AspectFit,
                        HeightRequest = 80,
                        WidthRequest = 80,
                        Margin = new Thickness(5)
                    }
                },
                brandTitle
            }
        };
        Flyout.Children.Add(brand);

        Flyout.Children.Add(CreateDivider(1));

        // Настройки и действия
        ContinuousScanSwitch = new Switch { OnColor = Resource<Color>("Primary") };
        ContinuousScanSwitch.Loaded += ContinuousScanSwitch_Loaded;
        ContinuousScanSwitch.Toggled += ContinuousScanSwitch_Toggled;

        AutoUpdateSwitch = new Switch { OnColor = Resource<Color>("Primary") };
        AutoUpdateSwitch.Loaded += AutoUpdateSwitch_Loaded;
        AutoUpdateSwitch.Toggled += AutoUpdateSwitch_Toggled;

        AuthorizeBtn = CreateMenuButton("👤 Авторизация", AuthorizeBtn_Clicked);
        AuthorizeBtn.BackgroundColor = Resource<Color>("Primary");
        AuthorizeBtn.TextColor = Colors.White;

        CheckUpdatesBtn = CreateMenuButton("🔄 Проверить обновления", CheckUpdatesBtn_Clicked);
        CheckUpdatesBtn.SetAppThemeColor(VisualElement.BackgroundColorProperty, Resource<Color>("Gray300"), Resource<Color>("Gray900"));
        CheckUpdatesBtn.SetAppThemeColor(Button.TextColorProperty, Resource<Color>("Black"), Resource<Color>("White"));

        ExportDraftsBtn = CreateMenuButton("📤 Выгрузить черновики", ExportDraftsBtn_Clicked);
        ExportDraftsBtn.SetAppThemeColor(VisualElement.BackgroundColorProperty, Resource<Color>("Gray300"), Resource<Color>("Gray900"));
        ExportDraftsBtn.SetAppThemeColor(Button.TextColorProperty, Resource<Color>("Black"), Resource<Color>("White"));

        var actions = new VerticalStackLayout
        {
            Padding = new Thickness(20),
            Spacing = 15,
            Children =
            {
                CreateSettingRow("Потоковое сканирование", ContinuousScanSwitch),
                CreateSettingRow("Автообновление приложения", AutoUpdateSwitch),
                AuthorizeBtn,
                CheckUpdatesBtn,
                ExportDraftsBtn
            }
        };
        Grid.SetRow(actions, 2);
        Flyout.Children.Add(actions);

        Flyout.Children.Add(CreateDivider(3));

        // Подвал меню с текущей датой
        var footerTitle = new Label
        {
            Text = "МЕДИНФО",
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Center
        };
        footerTitle.SetAppThemeColor(Label.TextColorProperty, Resource<Color>("Black"), Resource<Color>("White"));

        var footerDate = new Label
        {
            HorizontalOptions = LayoutOptions.Center,
            FontSize = 12
        };
        footerDate.SetBinding(Label.TextProperty, new Binding(".", source: DateTime.Now, stringFormat: "{0:dd MMMM yyyy}"));
        footerDate.SetAppThemeColor(Label.TextColorProperty, Resource<Color>("Gray500"), Resource<Color>("Gray400"));

        var footer = new VerticalStackLayout
        {
            Padding = new Thickness(20, 15, 20, 30),
            Spacing = 5,
            Children = { footerTitle, footerDate }
        };
        Grid.SetRow(footer, 4);
        Flyout.Children.Add(footer);

        root.Children.Add(Flyout);

        Content = new ScrollView { Content = root };
    }

    /// <summary>
    /// Places the tile in the grid through attached row and column properties, so callers only add
    /// it to the grid's children.
    /// </summary>
    private static Border CreateTile(string icon, string title, Thickness margin, int row, int column, EventHandler<TappedEventArgs> tapped)
    {
        var tile = new Border
        {
            HeightRequest = 250,
            WidthRequest = 150,
            Margin = margin,
            Shadow = Resource<Shadow>("CommonShadow"),
            StrokeShape = new Rectangle { RadiusX = 10, RadiusY = 10 },
            Content = new VerticalStackLayout
            {
                Margin = new Thickness(-10),
                Children =
                {
                    new Image
                    {
                        Source = ImageSource.FromFile(icon),
                        WidthRequest = 100,
                        HeightRequest = 180,
                        Margin = new Thickness(-10)
                    },
                    new Label
                    {
                        Margin = new Thickness(0),
                        Text = title,
                        WidthRequest = 130,
                        HeightRequest = 50,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center
                    }
                }
            }
        };
        // Stroke and background switch with the light or dark app theme.
        tile.SetAppTheme<Brush>(Border.StrokeProperty, new SolidColorBrush(Resource<Color>("Gray100")), new SolidColorBrush(Resource<Color>("Gray950")));
        tile.SetAppThemeColor(VisualElement.BackgroundColorProperty, Resource<Color>("White"), Resource<Color>("Gray950"));
        Grid.SetRow(tile, row);
        Grid.SetColumn(tile, column);

        // The recognizer raises Tapped with the tile as sender, which is why the page handlers
        // check that sender is a Border.
        var tap = new TapGestureRecognizer();
        tap.Tapped += tapped;
        tile.GestureRecognizers.Add(tap);
        return tile;
    }

    /// <summary>
    /// Gives a one-unit line inset by 20 on each side, used as Flyout rows 1 and 3.
    /// </summary>
    private static BoxView CreateDivider(int row)
    {
        var divider = new BoxView
        {
            HeightRequest = 1,
            Margin = new Thickness(20, 0)
        };
        divider.SetAppThemeColor(BoxView.ColorProperty, Resource<Color>("Gray200"), Resource<Color>("Gray900"));
        Grid.SetRow(divider, row);
        return divider;
    }

    /// <summary>
    /// The label takes the star column and the switch the auto column, so the switch sits at the
    /// right edge whatever the title length.
    /// </summary>
    private static Border CreateSettingRow(string title, Switch toggle)
    {
        var label = new Label
        {
            Text = title,
            VerticalOptions = LayoutOptions.Center,
            FontAttributes = FontAttributes.Bold
        };
        Grid.SetColumn(label, 0);
        label.SetAppThemeColor(Label.TextColorProperty, Resource<Color>("Black"), Resource<Color>("White"));
        Grid.SetColumn(toggle, 1);

        var settingRow = new Border
        {
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
            StrokeThickness = 0,
            Padding = new Thickness(15, 10),
            Margin = new Thickness(0, 0, 0, 10),
            Content = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
                Children = { label, toggle }
            }
        };
        settingRow.SetAppThemeColor(VisualElement.BackgroundColorProperty, Resource<Color>("Gray200"), Resource<Color>("Gray900"));
        return settingRow;
    }

    /// <summary>
    /// Fills the menu width; colors are left for the caller to set.
    /// </summary>
    private static Button CreateMenuButton(string text, EventHandler clicked)
    {
        var button = new Button
        {
            Text = text,
            HorizontalOptions = LayoutOptions.Fill,
            FontAttributes = FontAttributes.Bold,
            FontSize = 16,
            CornerRadius = 10,
            BorderWidth = 0,
            HeightRequest = 50
        };
        button.Clicked += clicked;
        return button;
    }
}
