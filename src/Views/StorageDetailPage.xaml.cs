namespace galnotix.Views;

public partial class StorageDetailPage : ContentPage
{
    public StorageDetailPage()
    {
        InitializeComponent();
    }
}
