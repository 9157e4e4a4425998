/*
 * Shows inventory items and closes with the chosen item, or null on cancel; a shared flag blocks a
 * second close.
 */
using galnotix.ApiClient.ApiModels;
using CommunityToolkit.Maui.Views;

namespace galnotix.Views.Popups;

public partial class BatchSelectionPopup : Popup
{
    public List<InventoryDataModel.Item> Items { get; set; }

    /// <summary>
    /// Set before CloseAsync so taps during the awaited close return early.
    /// </summary>
    private bool _isClosing;

    public BatchSelectionPopup(List<InventoryDataModel.Item> items)
    {
        Items = items;
        InitializeComponent();
    }

    // ✅ BY-TAP селекция
    private async void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        if (_isClosing)
            return;

        // Prefer the tapped element's bound item; otherwise fall back to the items control's
        // SelectedItem.
        if (sender is BindableObject bo && bo.BindingContext is InventoryDataModel.Item item)
        {
            _isClosing = true;
            await CloseAsync(item);
            return;
        }

        if (items.SelectedItem != null)
        {
            _isClosing = true;
            await CloseAsync(items.SelectedItem);
        }
    }

    // ✅ Отмена
    private async void Cancel_Clicked(object sender, EventArgs e)
    {
        if (_isClosing)
            return;

        _isClosing = true;
        // Null result means nothing chosen.
        await CloseAsync(null);
    }
}
