namespace galnotix.Views.Popups;

using galnotix.ApiClient.ApiModels;

public partial class GoodSelectionPopup
{
    public List<GoodsByBarcodeResponse.Item> Items { get; set; }

    /// <summary>
    /// Создаёт попап выбора товара.
    /// </summary>
    /// <param name="items">Список доступных товаров.</param>
    public GoodSelectionPopup(List<GoodsByBarcodeResponse.Item> items)
    {
        // Set before InitializeComponent because Items raises no change notification, so the XAML
        // must find the list already filled when it loads.
        Items = items;
        InitializeComponent();
    }

    private async void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        // If neither a tapped row nor a selection yields an item, the popup stays open.
        if ((sender as BindableObject)?.BindingContext is GoodsByBarcodeResponse.Item item)
        {
            // Нажатие по ячейке
            await popup.CloseAsync(item);
        }
        else if (items.SelectedItem is not null)
        {
            await popup.CloseAsync(items.SelectedItem);
        }
    }

    /// <summary>
    /// Закрывает попап без выбора товара.
    /// </summary>
    private async void Cancel_Clicked(object sender, EventArgs e)
    {
        await popup.CloseAsync();
    }
}
