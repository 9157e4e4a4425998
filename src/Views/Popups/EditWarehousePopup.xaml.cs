/*
 * Popup for a warehouse storage entry whose two constructors each build the view from its markup.
 */
using CommunityToolkit.Maui.Views;

namespace galnotix.Views.Popups;

public partial class EditWarehousePopup : Popup
{
    private string _StorageName;
    private int _StorageId;
    private int _StorageType;

    public EditWarehousePopup()
    {
        InitializeComponent();
    }

    public EditWarehousePopup(string storageName, int storageType, int id, List<int> storageTypes)
    {
        InitializeComponent();
    }
}
