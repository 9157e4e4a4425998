/*
 * Code-behind for a XAML content page whose constructor only loads its markup.
 */
using galnotix.ViewModels.Reports;

namespace galnotix.Views.Reports;

public partial class RevenueReportPageView : ContentPage
{
	public RevenueReportPageView()
	{
		// Builds the controls declared in the XAML; no binding context is set here.
		InitializeComponent();
	
	}
}
