/*
 * Only loads the page XAML; ScanQRPage sets its DocumentsViewModel.
 */
namespace galnotix.Views;

public partial class DocumentsPageView : ContentPage
{
    public DocumentsPageView()
    {
        InitializeComponent();
    }
}
