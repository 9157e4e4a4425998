/*
 * Popup for a new storage place. The three type buttons map to savePlaceType codes through _types,
 * and the dropdown lists warehouses by name. Add closes with an AddStoragePopupResultModel; Cancel
 * closes with no result.
 */
using CommunityToolkit.Maui.Views;
using galnotix.Models.Common;
using static galnotix.ApiClient.ApiModels.SavePlacesReponse;

namespace galnotix.Views.Popups;

public partial class AddStoragePopup : Popup
{
    // savePlaceType по порядку кнопок: Витрина, Склад, Другое
    readonly int[] _types = { 1, 2, 0 };
    readonly List<Item> _warehouses;

    public AddStoragePopup(List<Item> warehouses, int savePlaceType)
    {
        InitializeComponent();
        _warehouses = warehouses ?? new List<Item>();
        parentItemsDropdown.ItemsSource = _warehouses.Select(x => x.savePlaceName).ToList();
        // An unknown type selects the first button: for example, 5 gives IndexOf -1, which is
        // clamped to 0 and means type 1.
        rbuttons.SelectedIndex = Math.Max(Array.IndexOf(_types, savePlaceType), 0);
    }

    async void CancelBtn_Clicked(object sender, EventArgs e)
    {
        await this.CloseAsync();
    }

    async void AddBtn_Clicked(object sender, EventArgs e)
    {
        // The parent is matched by name, so with duplicate names the first warehouse wins, and no
        // selection gives null. An unset button index falls back to type 1.
        var result = new AddStoragePopupResultModel
        {
            Title = placeNameTB.Text,
            SavePlaceType = _types[Math.Max(rbuttons.SelectedIndex, 0)],
            ParentSavePlaceId = _warehouses.FirstOrDefault(x => x.savePlaceName == parentItemsDropdown.SelectedItem as string)?.savePlaceId
        };

        await this.CloseAsync(result);
    }
}
