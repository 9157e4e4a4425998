using galnotix.Helpers;
using galnotix.Services.Printers;
using galnotix.ViewModels.Reports;

namespace galnotix.Views.Reports;

public partial class RevenueReportPageView : ContentPage
{
	public RevenueReportPageView()
	{
		InitializeComponent();
	
	}
}
