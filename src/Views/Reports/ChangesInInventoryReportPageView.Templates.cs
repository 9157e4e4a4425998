// Ignore Spelling: roznica

using CommunityToolkit.Maui.Views;

namespace galnotix.Views.Reports;

using System;
using CheckBox = UraniumUI.Material.Controls.CheckBox;

public partial class ChangesInInventoryReportPageView : ContentPage
{
	
	public ChangesInInventoryReportPageView()
	{
		// InitializeComponent builds the members declared in the XAML half of this partial class,
		// so it must run before any of them are used.
		InitializeComponent();
	}

	/// <summary>
	/// Looks up a color by key in the application-wide resource dictionary. It returns null when
	/// there is no current application, when the key is missing, or when the stored value is not a
	/// Color (the as cast). A wrong key therefore gives the caller null rather than an exception.
	/// </summary>
	private static Color GetResourceColor(string key)
	{
		return Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value) ? value as Color : null;
	}

	/// <summary>
	/// Returns a DataTemplate whose factory lambda builds one card per item. The card is a rounded
	/// Border holding an Expander: its header shows the FilialName value and a four-week total, and
	/// its body lists sixteen caption/value rows. Every Binding here sets only a Path, so each one
	/// resolves against the BindingContext given to the created view. Paths are plain strings, so a
	/// misspelled name is not caught at compile time.
	/// </summary>
	private DataTemplate LoadDataTemplate()
	{
		return
		   new DataTemplate(
		   () =>
		   {
			   // The lambda runs each time a new item view is created. Colors are read as values
			   // at that moment rather than as dynamic resource references, so replacing a
			   // resource later does not change cards that already exist.
			   var border = new Border();
			   border.Margin = new Thickness(0, 0, 0, 10);
			   // The light and dark stroke are both the Primary brush, so the outline stays the
			   // same in either theme; only the background set on the next line changes.
			   border.SetAppTheme<Brush>(Border.StrokeProperty, new SolidColorBrush(GetResourceColor("Primary")), new SolidColorBrush(GetResourceColor("Primary")));
			   border.StrokeThickness = 1;
			   // SetAppThemeColor uses White under the light theme and Gray950 under the dark
			   // theme, and switches when the app theme changes.
			   border.SetAppThemeColor(VisualElement.BackgroundColorProperty, GetResourceColor("White"), GetResourceColor("Gray950"));
			   border.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle() { CornerRadius = new CornerRadius(10) };

			   Expander expander = new Expander();
			   // While the item's IsDataLoaded is false the expander is disabled, so the detail
			   // rows are not offered before the figures are present.
			   expander.SetBinding(Expander.IsEnabledProperty, new Binding() { Path = "IsDataLoaded" });
               // The header is two rows by two columns. The Star column takes the remaining width
               // for captions, and the Auto column sizes to its widest value, which keeps the
               // figures at the right edge.
               Grid expanderHeader = new Grid
			   {
				   Padding = new Thickness(15),
				   RowDefinitions =
				   {
					   new RowDefinition { Height = GridLength.Auto },
					   new RowDefinition { Height = GridLength.Auto }
				   },
				   ColumnDefinitions =
				   {
					   new ColumnDefinition { Width = GridLength.Star },
					   new ColumnDefinition { Width = GridLength.Auto }
				   }
			   };

			   Label FilialName = new Label { FontAttributes = FontAttributes.Bold, FontSize = 16 };
			   FilialName.SetBinding(Label.TextProperty, new Binding() { Path = "FilialName" });
			   // Spanning both columns gives the name the full width of row 0 instead of sharing
			   // it with the value column.
			   FilialName.SetValue(Grid.ColumnSpanProperty, 2);

               Label inscriptionWeek4 = new Label
			   {
				   Text = "Снижение за 4 недели:",
				   FontSize = 14,
				   TextColor = GetResourceColor("Gray400")
               };
			   // The caption takes row 1 and keeps the default column 0, opposite the total placed
			   // in column 1 below.
			   inscriptionWeek4.SetValue(Grid.RowProperty, 1);

			   Label inscriptionAllWeek4 = new Label
			   {
				   FontSize = 14,
				   TextColor = GetResourceColor("Primary"),
			   };
			   // N1 formats with one decimal and the current culture's separators. For example,
			   // 12345.67 shows as "12,345.7 руб." under an English culture, and with a space
			   // group separator and a comma decimal under Russian. The header reads week4All,
			   // which is a different property from the week4 value shown in row 4 of the body.
			   inscriptionAllWeek4.SetBinding(Label.TextProperty, new Binding() { StringFormat = "{0:N1} руб.", Path = "week4All" });
			   inscriptionAllWeek4.SetValue(Label.FontAttributesProperty, FontAttributes.Bold);
			   inscriptionAllWeek4.SetValue(Grid.RowProperty, 1);
			   inscriptionAllWeek4.SetValue(Grid.ColumnProperty, 1);
			   // End alignment inside the Auto column keeps the figure flush right even when its
			   // text is shorter than the column.
			   inscriptionAllWeek4.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
			   // The order of adding does not decide placement; the attached Row, Column and
			   // ColumnSpan values set above do.
			   expanderHeader.Children.Add(FilialName);
			   expanderHeader.Children.Add(inscriptionWeek4);
			   expanderHeader.Children.Add(inscriptionAllWeek4);

			   expander.Header = expanderHeader;

			   // Seventeen Auto rows: row 0 holds the divider, and rows 1 to 16 each hold a
			   // caption in column 0 and a value in column 1. A new row needs its own
			   // RowDefinition here, and every later Grid.Row index must shift by one to keep the
			   // pairs aligned. Top padding is 0 because the header above already has 15 of
			   // padding.
			   var expanderContent =
				   new Grid
				   {
					   Padding = new(15, 0, 15, 15),
					   RowDefinitions =
					   {
						   new RowDefinition { Height = GridLength.Auto },
						   new RowDefinition { Height = GridLength.Auto },
						   new RowDefinition { Height = GridLength.Auto },
						   new RowDefinition { Height = GridLength.Auto },
						   new RowDefinition { Height = GridLength.Auto },
						   new RowDefinition { Height = GridLength.Auto },
						   new RowDefinition { Height = GridLength.Auto },
						   new RowDefinition { Height = GridLength.Auto },
						   new RowDefinition { Height = GridLength.Auto },
						   new RowDefinition { Height = GridLength.Auto },
						   new RowDefinition { Height = GridLength.Auto },
						   new RowDefinition { Height = GridLength.Auto },
						   new RowDefinition { Height = GridLength.Auto },
						   new RowDefinition { Height = GridLength.Auto },
						   new RowDefinition { Height = GridLength.Auto },
						   new RowDefinition { Height = GridLength.Auto },
						   new RowDefinition { Height = GridLength.Auto }
					   },
					   ColumnDefinitions =
					   {
						   new ColumnDefinition { Width = GridLength.Star },
						   new ColumnDefinition { Width = GridLength.Auto }
					   },
					   RowSpacing = 5
				   };

			   // A BoxView 1 unit high serves as the divider. Its bottom margin of 10 adds to the
			   // RowSpacing of 5 before the first figure row.
			   var line = new BoxView{ HeightRequest = 1, Color = GetResourceColor("Gray500"), Margin = new(0, 0, 0, 10) };
			   line.SetValue(Grid.ColumnSpanProperty, 2);
			   expanderContent.Children.Add(line);

               // Rows 1 to 4 show week1 to week4 with the same bold, right-aligned one-decimal
               // currency format as the header total.
               Label inscriptionWeek1 = new Label { Text = "Снижение за 1 неделю:" };
			   inscriptionWeek1.SetValue(Grid.RowProperty, 1);
			   Label inscriptionAllWeek1 = new Label { 
				   FontAttributes = FontAttributes.Bold,
				   HorizontalOptions = LayoutOptions.End
			   };
			   inscriptionAllWeek1.SetValue(Grid.RowProperty, 1);
			   inscriptionAllWeek1.SetValue(Grid.ColumnProperty, 1);
			   inscriptionAllWeek1.SetBinding(Label.TextProperty, new Binding() { StringFormat = "{0:N1} руб.", Path = "week1" });
			   expanderContent.Children.Add(inscriptionWeek1);
			   expanderContent.Children.Add(inscriptionAllWeek1);

			   Label inscriptionWeek2 = new Label { Text = "Снижение за 2 неделю:" };
			   inscriptionWeek2.SetValue(Grid.RowProperty, 2);
               Label inscriptionAllWeek2 = new Label {
				   FontAttributes = FontAttributes.Bold,
				   HorizontalOptions = LayoutOptions.End
			   };
			   inscriptionAllWeek2.SetValue(Grid.RowProperty, 2);
			   inscriptionAllWeek2.SetValue(Grid.ColumnProperty, 1);
			   inscriptionAllWeek2.SetBinding(Label.TextProperty, new Binding() { StringFormat = "{0:N1} руб.", Path = "week2" });
			   expanderContent.Children.Add(inscriptionWeek2);
			   expanderContent.Children.Add(inscriptionAllWeek2);

			   Label inscriptionWeek3 = new Label { Text = "Снижение за 3 неделю:" };
			   inscriptionWeek3.SetValue(Grid.RowProperty, 3);
               Label inscriptionAllWeek3 = new Label {
				   FontAttributes = FontAttributes.Bold,
				   HorizontalOptions = LayoutOptions.End
			   };
			   inscriptionAllWeek3.SetValue(Grid.RowProperty, 3);
			   inscriptionAllWeek3.SetValue(Grid.ColumnProperty, 1);
			   inscriptionAllWeek3.SetBinding(Label.TextProperty, new Binding() { StringFormat = "{0:N1} руб.", Path = "week3" });
			   expanderContent.Children.Add(inscriptionWeek3);
			   expanderContent.Children.Add(inscriptionAllWeek3);

			   Label inscriptionWeek4OnContent = new Label { Text = "Снижение за 4 неделю:" };
			   inscriptionWeek4OnContent.SetValue(Grid.RowProperty, 4);
			   Label inscriptionAllWeek4OnContent = new Label {
				   FontAttributes = FontAttributes.Bold,
				   HorizontalOptions = LayoutOptions.End
			   };
			   inscriptionAllWeek4OnContent.SetValue(Grid.RowProperty, 4);
			   inscriptionAllWeek4OnContent.SetValue(Grid.ColumnProperty, 1);
			   inscriptionAllWeek4OnContent.SetBinding(Label.TextProperty, new Binding() { StringFormat = "{0:N1} руб.", Path = "week4" });
			   expanderContent.Children.Add(inscriptionWeek4OnContent);
			   expanderContent.Children.Add(inscriptionAllWeek4OnContent);

			   // Rows 5 and 6 show a count and a money value for items bound to uQntNoMove and
			   // sumRoznNoMove.
			   Label inscriptionUQntNoMove = new Label { Text = "Упаковок без движения:" };
			   inscriptionUQntNoMove.SetValue(Grid.RowProperty, 5);
               Label inscriptionsUQntNoMove = new Label {
				   FontAttributes = FontAttributes.Bold,
				   HorizontalOptions = LayoutOptions.End,
			   };
			   inscriptionsUQntNoMove.SetValue(Grid.RowProperty, 5);
			   inscriptionsUQntNoMove.SetValue(Grid.ColumnProperty, 1);
			   // N0 drops the decimal part and rounds, so 1234.0 shows as "1,234 шт." and 7.6 as
			   // "8 шт.", with the group separator taken from the culture.
			   inscriptionsUQntNoMove.SetBinding(Label.TextProperty, new Binding() { StringFormat = "{0:N0} шт.", Path = "uQntNoMove" });
			   expanderContent.Children.Add(inscriptionUQntNoMove);
			   expanderContent.Children.Add(inscriptionsUQntNoMove);
               
			   Label inscriptionSumRoznNoMove = new Label { Text = "Стоимость без движения:" };
			   inscriptionSumRoznNoMove.SetValue(Grid.RowProperty, 6);
               Label inscriptionsSumRoznNoMove = new Label {
				    FontAttributes = FontAttributes.Bold,
				    HorizontalOptions = LayoutOptions.End,
			    };
			    inscriptionsSumRoznNoMove.SetValue(Grid.RowProperty, 6);
			    inscriptionsSumRoznNoMove.SetValue(Grid.ColumnProperty, 1);
			    inscriptionsSumRoznNoMove.SetBinding(Label.TextProperty, new Binding() { StringFormat = "{0:N1} руб.", Path = "sumRoznNoMove" });
			    expanderContent.Children.Add(inscriptionSumRoznNoMove);
			    expanderContent.Children.Add(inscriptionsSumRoznNoMove);

			    // Rows 7 and 8 repeat the count-then-money pattern for uQntBalanceRemains and
			    // sumRoznuQntBalanceRemains.
			    Label inscriptionUQntBalanceRemains = new Label { Text = "Товаров с превыш. нормы:" };
			    inscriptionUQntBalanceRemains.SetValue(Grid.RowProperty, 7);
                Label inscriptionsUQntBalanceRemains = new Label {
				    FontAttributes = FontAttributes.Bold,
				    HorizontalOptions = LayoutOptions.End,
			    };
			    inscriptionsUQntBalanceRemains.SetValue(Grid.RowProperty, 7);
			    inscriptionsUQntBalanceRemains.SetValue(Grid.ColumnProperty, 1);
			    inscriptionsUQntBalanceRemains.SetBinding(Label.TextProperty, new Binding() { StringFormat = "{0:N0} шт.",Path = "uQntBalanceRemains" });
			    expanderContent.Children.Add(inscriptionUQntBalanceRemains);
			    expanderContent.Children.Add(inscriptionsUQntBalanceRemains);

			    Label inscriptionsumRoznuQntBalanceRemains = new Label { Text = "Стоимость с превыш. нормы:" };
			    inscriptionsumRoznuQntBalanceRemains.SetValue(Grid.RowProperty, 8);
               Label inscriptionssumRoznuQntBalanceRemains = new Label {
				    FontAttributes = FontAttributes.Bold,
				    HorizontalOptions = LayoutOptions.End,
			    };
			    inscriptionssumRoznuQntBalanceRemains.SetValue(Grid.RowProperty, 8);
			    inscriptionssumRoznuQntBalanceRemains.SetValue(Grid.ColumnProperty, 1);
			    inscriptionssumRoznuQntBalanceRemains.SetBinding(Label.TextProperty, new Binding() { StringFormat = "{0:N1} руб.", Path = "sumRoznuQntBalanceRemains" });
			    expanderContent.Children.Add(inscriptionsumRoznuQntBalanceRemains);
			    expanderContent.Children.Add(inscriptionssumRoznuQntBalanceRemains);
               
				// The caption is centered vertically because the CheckBox is taller than one text
				// line; the text-only rows keep the default alignment.
				Label inscriptionAutoOrder = new Label { Text = "Автозаказ:", VerticalOptions = LayoutOptions.Center };
				inscriptionAutoOrder.SetValue(Grid.RowProperty, 9);
				// IsDisabled makes this box a display of the bound isUseAutoOrder flag rather than
				// an input.
				var checkboxAutoOrder = new CheckBox{ Type = CheckBox.CheckType.Box, IsDisabled = true, HorizontalOptions = LayoutOptions.End };
				checkboxAutoOrder.SetValue(Grid.RowProperty, 9);
				checkboxAutoOrder.SetValue(Grid.ColumnProperty, 1);
				checkboxAutoOrder.SetBinding(CheckBox.IsCheckedProperty, new Binding() {Path = "isUseAutoOrder" });
				expanderContent.Children.Add(inscriptionAutoOrder);
				expanderContent.Children.Add(checkboxAutoOrder);

			    // Row 10 shows oborotRozn with the same one-decimal currency format as the weekly
			    // rows.
			    Label inscriptionOborotRozn = new Label { Text = "Сумма продаж в розничных ценах:" };
			    inscriptionOborotRozn.SetValue(Grid.RowProperty, 10);
			    Label inscriptionsOborotRozn = new Label {
				    FontAttributes = FontAttributes.Bold,
				    HorizontalOptions = LayoutOptions.End,
			    };
			    inscriptionsOborotRozn.SetValue(Grid.RowProperty, 10);
			    inscriptionsOborotRozn.SetValue(Grid.ColumnProperty, 1);
			    inscriptionsOborotRozn.SetBinding(Label.TextProperty, new Binding() { StringFormat = "{0:N1} руб.", Path = "oborotRozn" });
			    expanderContent.Children.Add(inscriptionOborotRozn);
			    expanderContent.Children.Add(inscriptionsOborotRozn);

			    Label inscriptionOstRoznForBegin = new Label { Text = "Остаток в начале:" };
			    inscriptionOstRoznForBegin.SetValue(Grid.RowProperty, 11);
			    Label inscriptionsOstRoznForBegin = new Label {
				    FontAttributes = FontAttributes.Bold,
				    HorizontalOptions = LayoutOptions.End,
			    };
			    inscriptionsOstRoznForBegin.SetValue(Grid.RowProperty, 11);
			    inscriptionsOstRoznForBegin.SetValue(Grid.ColumnProperty, 1);
			    // The opening and closing values in rows 11 and 12 use N1 with no unit suffix,
			    // unlike the money rows around them.
			    inscriptionsOstRoznForBegin.SetBinding(Label.TextProperty, new Binding() { StringFormat = "{0:N1}", Path = "ostRoznForBegin" });
			    expanderContent.Children.Add(inscriptionOstRoznForBegin);
			    expanderContent.Children.Add(inscriptionsOstRoznForBegin);

			    Label inscriptionOstRoznForEnd = new Label { Text = "Остаток в конце:" };
			    inscriptionOstRoznForEnd.SetValue(Grid.RowProperty, 12);
                Label inscriptionsOstRoznForEnd = new Label {
				    FontAttributes = FontAttributes.Bold,
				    HorizontalOptions = LayoutOptions.End,
			    };
			    inscriptionsOstRoznForEnd.SetValue(Grid.RowProperty, 12);
			    inscriptionsOstRoznForEnd.SetValue(Grid.ColumnProperty, 1);
			    inscriptionsOstRoznForEnd.SetBinding(Label.TextProperty, new Binding() { StringFormat = "{0:N1}", Path = "ostRoznForEnd" });
			    expanderContent.Children.Add(inscriptionOstRoznForEnd);
			    expanderContent.Children.Add(inscriptionsOstRoznForEnd);

			    Label inscriptionTKOday = new Label { Text = "Оборачиваемость:" };
			    inscriptionTKOday.SetValue(Grid.RowProperty, 13);
			    Label inscriptionsTKOday = new Label {
				    FontAttributes = FontAttributes.Bold,
				    HorizontalOptions = LayoutOptions.End,
			    };
			    inscriptionsTKOday.SetValue(Grid.RowProperty, 13);
			    inscriptionsTKOday.SetValue(Grid.ColumnProperty, 1);
			    // TKOday is rounded to a whole number by N0, so 12.6 shows as "13 дн.".
			    inscriptionsTKOday.SetBinding(Label.TextProperty, new Binding() { StringFormat = "{0:N0} дн.", Path = "TKOday" });
			    expanderContent.Children.Add(inscriptionTKOday);
			    expanderContent.Children.Add(inscriptionsTKOday);

			    Label inscriptionMarket = new Label { Text = "Маркетинг АСНА/Созвездие:", VerticalOptions = LayoutOptions.Center };
			    inscriptionMarket.SetValue(Grid.RowProperty, 14);
			    // This uses the same display-only checkbox pattern as row 9, bound to
			    // isASNA_BDN_Need.
			    var checkboxMarket = new CheckBox { Type = CheckBox.CheckType.Box, IsDisabled = true, HorizontalOptions = LayoutOptions.End };
			    checkboxMarket.SetValue(Grid.RowProperty, 14);
			    checkboxMarket.SetValue(Grid.ColumnProperty, 1);
			    checkboxMarket.SetBinding(CheckBox.IsCheckedProperty, new Binding() { Path = "isASNA_BDN_Need" });
			    expanderContent.Children.Add(inscriptionMarket);
			    expanderContent.Children.Add(checkboxMarket);

			    Label inscriptionSurplusuQntASNA = new Label { Text = "Излишки (упаковки) АСНА:" };
			    inscriptionSurplusuQntASNA.SetValue(Grid.RowProperty, 15);
			    Label inscriptionsSurplusuQntASNA = new Label {
				    FontAttributes = FontAttributes.Bold,
				    HorizontalOptions = LayoutOptions.End,
			    };
			    inscriptionsSurplusuQntASNA.SetValue(Grid.RowProperty, 15);
			    inscriptionsSurplusuQntASNA.SetValue(Grid.ColumnProperty, 1);
			    // The surplus count uses N0 with no unit suffix, unlike the "шт." count rows
			    // above.
			    inscriptionsSurplusuQntASNA.SetBinding(Label.TextProperty, new Binding() { StringFormat = "{0:N0}", Path = "surplusuQntASNA_BDN_Need" });
			    expanderContent.Children.Add(inscriptionSurplusuQntASNA);
			    expanderContent.Children.Add(inscriptionsSurplusuQntASNA);

			    Label inscriptionsurplusSumRoznASNA = new Label { Text = "Излишки (розн. цена) АСНА:" };
			    inscriptionsurplusSumRoznASNA.SetValue(Grid.RowProperty, 16);
			    Label inscriptionssurplusSumRoznASNA = new Label {
				    FontAttributes = FontAttributes.Bold,
				    HorizontalOptions = LayoutOptions.End,
			    };
			    inscriptionssurplusSumRoznASNA.SetValue(Grid.RowProperty, 16);
			    inscriptionssurplusSumRoznASNA.SetValue(Grid.ColumnProperty, 1);
			    // The last row, 16, uses the same one-decimal currency format for
			    // surplusSumRoznASNA_BDN_Need.
			    inscriptionssurplusSumRoznASNA.SetBinding(Label.TextProperty, new Binding() { StringFormat = "{0:N1} руб.", Path = "surplusSumRoznASNA_BDN_Need" });
			    expanderContent.Children.Add(inscriptionsurplusSumRoznASNA);
			    expanderContent.Children.Add(inscriptionssurplusSumRoznASNA);

			    // The content grid goes inside the expander, and the expander inside the bordered
			    // card. The Border is the root view that the factory returns for each item.
			    expander.Content = expanderContent;
			    border.Content = expander;

				return border;
                   });
	}

	/// <summary>
	/// Each call creates a new checkbox bound to isUseAutoOrder, so an instance is never shared
	/// between cells.
	/// </summary>
	private static object LoadAutoOrderCellTemplate() => CreateCheckBoxCell("isUseAutoOrder");

	/// <summary>
	/// The same as above, for the isASNA_BDN_Need flag that row 14 of the card also displays.
	/// </summary>
	private static object LoadMarketingCellTemplate() => CreateCheckBoxCell("isASNA_BDN_Need");

	/// <summary>
	/// Builds a display-only checkbox bound to the given path against whatever BindingContext it
	/// receives. It is centered horizontally, whereas the card's checkboxes are aligned to End.
	/// Unlike LoadDataTemplate, it returns the view itself rather than a template that builds
	/// views.
	/// </summary>
	private static CheckBox CreateCheckBoxCell(string path)
	{
		var checkBox = new CheckBox { Type = CheckBox.CheckType.Box, IsDisabled = true, HorizontalOptions = LayoutOptions.Center };
		checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding() { Path = path });
		return checkBox;
	}
}
