namespace galnotix.Views.Reports;

public partial class ReceiptsReportPageView : ContentPage
{
	public ReceiptsReportPageView()
	{
		InitializeComponent();
	}
}
