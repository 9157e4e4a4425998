/*
 * Runs the InventoryViewModel only while the page is visible: Start(this) on appearing and Stop on
 * disappearing. Nothing happens if BindingContext is another type.
 */
using galnotix.ViewModels;

namespace galnotix.Views;

public partial class InventoryPageView : ContentPage
{
    public InventoryPageView()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        (BindingContext as InventoryViewModel)?.Start(this);
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        (BindingContext as InventoryViewModel)?.Stop();
    }
}
