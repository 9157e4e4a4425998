/*
 * Popup for editing a storage entry. The detailed constructor keeps the name, type and id in
 * fields, fills the name entry and lists the given type numbers in the picker. Both button
 * handlers just close the popup.
 */
using CommunityToolkit.Maui.Views;

namespace galnotix.Views.Popups;

public partial class EditVitrinePopup : Popup
{
    public record StoragePickerItem(string storageTypeName, int storageType);

    private string _StorageName;
    private int _StorageId;
    private int _StorageType;

    private async void CancelBtn_Clicked(object sender, EventArgs e)
    {
        await CloseAsync();
    }

    private async void SaveBtn_Clicked(object sender, EventArgs e)
    {
        await CloseAsync();
    }

    public EditVitrinePopup()
    {
        InitializeComponent();
    }

    public EditVitrinePopup(string storageName, int storageType, int id, List<int> storageTypes)
    {
        InitializeComponent();
        _StorageName = storageName;
        _StorageType = storageType;
        _StorageId = id;

        // The name is shown as the entry's starting text, so an empty name leaves the entry blank.
        storageNameEntry.Text = _StorageName;
        storageTypePicker.ItemsSource = storageTypes;
    }
}
