/*
 * Code-behind for the indicators page: it creates its own view model, logs an entry each time the
 * page appears, and turns each tapped report tile into a navigation. Every tap handler follows the
 * same sequence: it logs the report opening with a display label and a snake_case key, then pushes
 * a new report page on the main thread. Each report page gets a view model built from the token
 * returned by StaticAppData.GetApiToken(). Pushes go through Application.Current.MainPage's
 * navigation stack, not this page's own Navigation property.
 */
using galnotix.ViewModels;
using UraniumUI.Material.Controls;
using galnotix.ViewModels.Reports;
using galnotix.Views.Reports;
using galnotix.Models;
using galnotix.Services;

namespace galnotix.Views;

public partial class IndicatorPageView : ContentPage
{
    public IndicatorPageView()
    {
        // This must run first so the elements declared in XAML exist before any binding context is
        // attached.
        InitializeComponent();
        // If the view model constructor throws, the error is sent to App Center crash tracking
        // instead of being rethrown, so the page still opens but BindingContext stays unset.
        try
        {
            BindingContext = new IndicatorVIewModel();
        }
        catch (Exception ex)
        {
            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
        }
        
    }

    /// <summary>
    /// This runs each time the page becomes visible, including when the user returns from a pushed
    /// report page, so an entry is logged on every return and not only on first display.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        ActionLogger.LogIndicatorEntered();
    }

    /// <summary>
    /// The handler is async void, so no caller awaits it; this try/catch is the only place its
    /// exceptions are handled.
    /// </summary>
    private async void RevenueReport_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
            // Logging happens before navigation, so the report is recorded as opened even if
            // creating its view model or pushing the page fails afterwards.
            ActionLogger.LogIndicatorReportOpened("Выручка", "revenue");
            // InvokeOnMainThreadAsync makes sure the push runs on the UI thread; if the handler is
            // already on that thread, the delegate runs directly.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Each tap builds a fresh page and view model with the current token. An exception
                // thrown by the view model constructor leaves the lambda and reaches the catch
                // below.
                await Application.Current.MainPage.Navigation.PushAsync(new RevenueReportPageView()
                {
                    BindingContext = new RevenueReportViewModel(StaticAppData.GetApiToken())
                });
            });
            
        }
        catch (Exception exception)
        {
            // The alert has an empty title and shows only the exception message.
            await Application.Current.MainPage.DisplayAlert("", exception.Message, "OK");
        }
    }

     private async void RealizedMarkup_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
            // The steps match the revenue handler; only the label, key, page and view model types
            // differ.
            ActionLogger.LogIndicatorReportOpened("Реализованная наценка", "realized_markup");
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Application.Current.MainPage.Navigation.PushAsync(new RealizedMarkupReportPageView()
                {
                    BindingContext = new RealizedMarkupReportViewModel(StaticAppData.GetApiToken())
                });
            });
            
        }
        catch (Exception exception)
        {
            await Application.Current.MainPage.DisplayAlert("", exception.Message, "OK");
        }
    }

    private async void InventoryReport_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
             // The log key here is the one used for inventory; the stock-change handler further
             // down uses a different key.
             ActionLogger.LogIndicatorReportOpened("Товарные запасы", "inventory");
             await MainThread.InvokeOnMainThreadAsync(async () =>
             {
                 await Application.Current.MainPage.Navigation.PushAsync(new InventoryReportPageView()
                 {
                     BindingContext = new InventoryReportViewModel(StaticAppData.GetApiToken())
                 });
             });
        }
        catch (Exception exception)
        {
            await Application.Current.MainPage.DisplayAlert("", exception.Message, "OK");
        }
    }

    private async void PersonalOrders_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
             // The log label is passed as displayed text, and the second argument is the stable
             // snake_case key.
             ActionLogger.LogIndicatorReportOpened("Персональные заказы", "personal_orders");
             await MainThread.InvokeOnMainThreadAsync(async () =>
             {
                 await Application.Current.MainPage.Navigation.PushAsync(new PersonalOrdersReportPageView()
                 {
                     BindingContext = new PersonalOrdersReportViewModel(StaticAppData.GetApiToken())
                 });
             });
        }
        catch (Exception exception)
        {
            await Application.Current.MainPage.DisplayAlert("", exception.Message, "OK");
        }
    }

    private async void ReceiptsReport_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
             // The page and view model are created inside the main-thread delegate, so their
             // constructors also run on the UI thread.
             ActionLogger.LogIndicatorReportOpened("Приходы", "receipts");
             await MainThread.InvokeOnMainThreadAsync(async () =>
             {
                 await Application.Current.MainPage.Navigation.PushAsync(new ReceiptsReportPageView()
                 {
                     BindingContext = new ReceiptsReportViewModel(StaticAppData.GetApiToken())
                 });
             });
        }
        catch (Exception exception)
        {
            await Application.Current.MainPage.DisplayAlert("", exception.Message, "OK");
        }
        
    }

    private async void CashiersReport_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
             ActionLogger.LogIndicatorReportOpened("Кассиры", "cashiers");
             await MainThread.InvokeOnMainThreadAsync(async () =>
             {
                 // The page type and view model type are named differently here, so the two must
                 // be kept paired by hand.
                 await Application.Current.MainPage.Navigation.PushAsync(new CashierStatisticsReportPageView()
                 {
                     BindingContext = new CashierStatiscticsReportViewModel(StaticAppData.GetApiToken())
                 });
             });
            
        }
        catch (Exception exception)
        {
            await Application.Current.MainPage.DisplayAlert("", exception.Message, "OK");
        }
    }

    private async void TodaySalesReport_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
             ActionLogger.LogIndicatorReportOpened("Продажи сегодня", "today_sales");
             await MainThread.InvokeOnMainThreadAsync(async () =>
             {
                 await Application.Current.MainPage.Navigation.PushAsync(new TodaySalesReportPageView()
                 {
                     BindingContext = new TodaySalesViewModel(StaticAppData.GetApiToken())
                 });
             });
        }
        catch (Exception exception)
        {
            await Application.Current.MainPage.DisplayAlert("", exception.Message, "OK");
        }
    }

     private async void MarkingReport_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
            ActionLogger.LogIndicatorReportOpened("Маркировка", "marking");
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // The object initializer omits the constructor parentheses; this still calls the
                // parameterless constructor, exactly as the other handlers do.
                await Application.Current.MainPage.Navigation.PushAsync(new MarkingReportPageVIew
                {
                    BindingContext = new MarkingReportVIewModel(StaticAppData.GetApiToken())
                });
            });
        }
        catch (Exception exception)
        {
            await Application.Current.MainPage.DisplayAlert("", exception.Message, "OK");
        }
    }

    private async void ChangesInInventoryReport_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
            ActionLogger.LogIndicatorReportOpened("Изменение товарного запаса", "changes_in_inventory");
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Like every handler above, failures during navigation are shown as an alert
                // rather than reported to crash tracking, unlike the constructor.
                await Application.Current.MainPage.Navigation.PushAsync(new ChangesInInventoryReportPageView()
                {
                    BindingContext = new ChangesInInventoryReportViewModel(StaticAppData.GetApiToken())
                });
            });
        }
        catch (Exception exception)
        {
            await Application.Current.MainPage.DisplayAlert("", exception.Message, "OK");
        }
    }
}
