namespace galnotix.Views;

public partial class DocumetDetailsPageView : ContentPage
{
    public DocumetDetailsPageView()
    {
        InitializeComponent();
    }
}
