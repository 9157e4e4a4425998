/*
 * Code-behind of the main page, binding it to a new MainPageViewModel.
 */
using galnotix.ViewModels;

namespace galnotix.Views;

public partial class MainPage : ContentPage
{
	public MainPage()
	{
		InitializeComponent();
		BindingContext = new MainPageViewModel();
	}
}
