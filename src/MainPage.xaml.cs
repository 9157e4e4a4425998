/*
 * Drives the main page: the constructor builds the layout and view model, hides the navigation
 * bar, and sets the indicator tile's visibility from the stored API token. The tile handlers ask
 * for camera permission and then push a scan page. The indicator tile pushes its page without
 * asking. The side menu opens and closes by animating Flyout, and Overlay.IsVisible serves as its
 * open flag. Overlay taps, the back button and the menu actions all close the menu. Each switch is
 * saved to Preferences, and an initialization flag stops the value restored on load from being
 * saved or logged again. OnAppearing can start an update check and can log in again using stored
 * credentials.
 */
using System.Diagnostics;
using CommunityToolkit.Maui.Views;
using galnotix.ApiClient;
using galnotix.Models;
using galnotix.Services;
using galnotix.ViewModels;
using galnotix.Views;
using galnotix.Views.Common;
using galnotix.Views.Popups;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.Controls.Shapes;

namespace galnotix;

public partial class MainPage : ContentPage
{
    int count = 0;
    /// <summary>
    /// These flags stay false while the Loaded handlers restore saved values, so the Toggled events
    /// raised then return early.
    /// </summary>
    private bool _isContinuousScanInitialized;
    private bool _isAutoUpdateInitialized;

    public MainPage()
    {

        // This must run before CheckAuth, which reads IndicatorFrame.
        InitializeComponent();

        try
        {
            BindingContext = new MainPageViewModel();
        }
        catch (Exception ex)
        {
            // If the view model cannot be created, the error is reported and the page keeps
            // working without a binding context.
            Crashes.TrackError(ex);
        }

        NavigationPage.SetHasNavigationBar(this, false);
        CheckAuth();
        ActionLogger.LogAppStart();
    }

    /// <summary>
    /// When opening, the overlay appears first and the menu slides in over 300 ms. When closing,
    /// the overlay hides only after the 400 ms slide-out ends, so the page stays dimmed until the
    /// menu is gone.
    /// </summary>
    async void ShowFlyout(object sender, EventArgs e)
    {
        if (!Overlay.IsVisible)
        {
            Overlay.IsVisible = true;
            await Flyout.TranslateTo(0, 0, 300, Easing.SinInOut);
        }
        else
        {
            await Flyout.TranslateTo(-400, 0, 400, Easing.SinInOut);
            Overlay.IsVisible = false;
        }
    }

    /// <summary>
    /// Because this is async void, callers go on without waiting for the animation to end.
    /// </summary>
    async void HideFlyout(object sender, EventArgs e)
    {
        await Flyout.TranslateTo(-400, 0, 400, Easing.SinInOut);
        Overlay.IsVisible = false;
    }

    /// <summary>
    /// Each case only breaks, so any parameter, including null or an unknown name, just leads to
    /// hiding the menu.
    /// </summary>
    void OnMenuItemTap(object sender, TappedEventArgs e)
    {
        // Простой способ - по параметру команды получить текст пункта
        string? menuItemName = e.Parameter as string;

        switch (menuItemName)
        {
            case "Flights":
                break;
            case "Beach Activities":
                break;
            case "Mail":
                break;
            case "Photos":
                break;
            case "Awards":
                break;
        }

        // Скрыть flyout
        HideFlyout(sender, e);
    }

    void OnOverlayTap(object sender, TappedEventArgs e)
    {
        HideFlyout(sender, e);
    }

    /// <summary>
    /// Setting IsToggled raises Toggled while the flag is false. That handler then returns early,
    /// and the flag is set true afterward.
    /// </summary>
    private void ContinuousScanSwitch_Loaded(object sender, EventArgs e)
    {
        if (sender is Microsoft.Maui.Controls.Switch aSwitch)
        {
            // Временно отключаем ивент, чтобы не вызвать лишнего сохранения/логирования при загрузке страницы
            _isContinuousScanInitialized = false;
            // Получаем значение из настроек при загрузке
            aSwitch.IsToggled = Preferences.Get("ContinuousScanEnabled", false);
            _isContinuousScanInitialized = true;
        }
    }

    /// <summary>
    /// Example: stored false, user turns the switch on, so e.Value is true. The value differs, so
    /// it is saved and logged. If the same value arrives again, it is neither saved nor logged.
    /// </summary>
    private void ContinuousScanSwitch_Toggled(object sender, ToggledEventArgs e)
    {
        if (!_isContinuousScanInitialized)
        {
            return;
        }

        if (Preferences.Get("ContinuousScanEnabled", false) == e.Value)
        {
            return;
        }

        // Сохраняем значение в настройки
        Preferences.Set("ContinuousScanEnabled", e.Value);
        ActionLogger.LogContinuousScanToggled(e.Value, "Главное меню");
    }

    /// <summary>
    /// Works like the continuous-scan pair, but the stored value defaults to true.
    /// </summary>
    private void AutoUpdateSwitch_Loaded(object sender, EventArgs e)
    {
        if (sender is Microsoft.Maui.Controls.Switch aSwitch)
        {
            _isAutoUpdateInitialized = false;
            aSwitch.IsToggled = Preferences.Get("AutoUpdateEnabled", true);
            _isAutoUpdateInitialized = true;
        }
    }

    private void AutoUpdateSwitch_Toggled(object sender, ToggledEventArgs e)
    {
        if (!_isAutoUpdateInitialized) return;
        if (Preferences.Get("AutoUpdateEnabled", true) == e.Value) return;

        Preferences.Set("AutoUpdateEnabled", e.Value);
        ActionLogger.LogAutoUpdateToggled(e.Value);
    }

    private void OnCounterClicked(object? sender, EventArgs e)
    {
        count++;
    }

    /// <summary>
    /// Asks the user only when permission is not yet granted, and returns true only if the final
    /// status is Granted. A denial leads to no navigation.
    /// </summary>
    private async Task<bool> CheckCameraPermission()
    {
        var status = await Permissions.CheckStatusAsync<Permissions.Camera>();

        if (status != PermissionStatus.Granted)
            status = await Permissions.RequestAsync<Permissions.Camera>();

        return status == PermissionStatus.Granted;
    }
    /// <summary>
    /// The inventory tile passes 911 to ScanQRPage. The other tiles pass their own numbers, and
    /// InventoryTapped and Button_Clicked pass none.
    /// </summary>
    private async void FrameTapped(object sender, TappedEventArgs e)
    {
        if (sender is Border border)
        {
            if (await CheckCameraPermission())
                await Navigation.PushAsync(new ScanQRPage(911));
        }

    }
    private async void InventoryTapped(object sender, TappedEventArgs e)
    {
        if (sender is Border border)
        {
            if (await CheckCameraPermission()) 
                await Navigation.PushAsync(new ScanQRPage());
        }
    }
    private async void StorageTapped(object sender, TappedEventArgs e)
    {
        if (sender is Border border)
        {
            if (await CheckCameraPermission())
                await Navigation.PushAsync(new ScanQRPage(269));
        }
    }
    /// <summary>
    /// Pushes the page without a camera check and without awaiting the navigation.
    /// </summary>
    private void IndicatorTapped(object sender, TappedEventArgs e)
    {
        if (sender is Border border)
        {
            Navigation.PushAsync(new IndicatorPageView());
        }
    }
    private async void DocumentTapped(object sender, TappedEventArgs e)
    {
        if (sender is Border border)
        {
            if (await CheckCameraPermission())
                await Navigation.PushAsync(new ScanQRPage(440));
        }
    }
    private async void Button_Clicked(object sender, EventArgs e)
    {
        if (await CheckCameraPermission())
            await Navigation.PushAsync(new ScanQRPage());
    }
    /// <summary>
    /// A token is stored only if the popup returns a non-empty string, and CheckAuth then shows the
    /// indicator tile. The menu closes in every case, including cancel.
    /// </summary>
    private async void AuthorizeBtn_Clicked(object sender, EventArgs e)
    {
        var popup = new AuthorizePopup();

        // Показать popup и ждать результат
        var result = await this.ShowPopupAsync(popup);

        if (result is string apiToken && !string.IsNullOrEmpty(apiToken))
        {
            StaticAppData.SetApiToken(apiToken);
            CheckAuth();
        }
        HideFlyout(null, null);
    }

    public void CheckAuth()
    {
        if (string.IsNullOrEmpty(StaticAppData.GetApiToken()))
        {
            IndicatorFrame.IsVisible = false;
        }
        else
        {
            IndicatorFrame.IsVisible = true;
        }

    }

    /// <summary>
    /// The update check runs without being awaited and shows nothing when no update exists.
    /// Auto-login runs only without a token and with remember-me set, and needs a positive login
    /// and a non-empty stored password. A status other than "0", or a null result, clears the
    /// stored credentials and the remember flag, so later appearances do not retry. An exception is
    /// only logged and keeps the credentials, so the next appearance tries again.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // Автопроверка обновлений
        if (Preferences.Get("AutoUpdateEnabled", true))
        {
            _ = UpdateService.CheckForUpdatesAsync(showNoUpdatesMessage: false);
        }

        if (string.IsNullOrEmpty(StaticAppData.GetApiToken()) && Preferences.Get("isRemember", false) == true)
        {
            int login = Preferences.Get("Login", 0);
            string password = await SecureStorage.Default.GetAsync("Password") ?? "";

            if (login > 0 && !string.IsNullOrEmpty(password))
            {
                var client = new BasisApiClient(false);
                try
                {
                    var result = await client.Login(login, password);
                    if (result != null && result.status == "0")
                    {
                        StaticAppData.SetApiToken(result.sessionId);
                        ActionLogger.LogAuthSuccess(login.ToString(), result.sessionId, true, "Автоматический вход");
                    }
                    else
                    {
                        Preferences.Remove("Login");
                        Preferences.Remove("Password");
                        SecureStorage.Default.Remove("Password");
                        Preferences.Remove("isRemember");
                        ActionLogger.LogAuthFailed(login.ToString(), "Ошибка сохраненной сессии", "Автоматический вход");
                    }
                }
                catch (Exception ex)
                {
                    ActionLogger.LogAuthFailed(login.ToString(), ex.Message, "Автоматический вход");
                }

                CheckAuth();
            }
        }
    }

    /// <summary>
    /// Passing true shows a message even when no update is found.
    /// </summary>
    private async void CheckUpdatesBtn_Clicked(object sender, EventArgs e)
    {
        HideFlyout(null, null);
        await UpdateService.CheckForUpdatesAsync(showNoUpdatesMessage: true);
    }

    private async void ExportDraftsBtn_Clicked(object sender, EventArgs e)
    {
        HideFlyout(null, null);
        await DraftExportService.ExportDraftsToServerAsync(this);
    }

    /// <summary>
    /// Returning true consumes the back press while the menu is open. Otherwise the default
    /// handling runs.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        // Если меню открыто, закрываем его по нажатию системной кнопки "Назад"
        if (Overlay != null && Overlay.IsVisible)
        {
            HideFlyout(null, null);
            return true; // Перехватываем стандартное поведение (выход)
        }
        return base.OnBackButtonPressed();
    }
}
