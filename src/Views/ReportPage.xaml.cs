/*
 * Code-behind of the report page, binding it to a new ReportPageViewModel.
 */
using galnotix.ViewModels;

namespace galnotix.Views;

public partial class ReportPage : ContentPage
{
	public ReportPage()
	{
		InitializeComponent();
		BindingContext = new ReportPageViewModel();
	}
}
