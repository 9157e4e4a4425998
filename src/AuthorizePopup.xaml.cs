/*
 * Shows a popup where the user enters a numeric login and a password, sends them to the auth API,
 * and closes with the session id on success or an empty string on cancel. On success it stores the
 * token through StaticAppData. If "remember" is checked, it keeps the login in Preferences and the
 * password in SecureStorage. Otherwise, and on any failed login, it clears those saved values. On
 * opening it refills the fields from saved values and moves a password still kept in Preferences
 * into SecureStorage.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using galnotix.ApiClient.ApiModels;
using galnotix.Models;


namespace galnotix.Views.Popups;

public partial class AuthorizePopup : Popup
{
	public AuthorizePopup()
	{
		InitializeComponent();
	}
	private async void LoginBtn_Clicked(object sender, EventArgs e)
	{
		try
		{
			// Non-numeric input becomes 0, so "abc" is sent and logged as login 0 instead of being
			// rejected.
			if (!int.TryParse(LoginText.Text, out int login))
				login = 0;

			Services.ActionLogger.LogAuthAttempt(login.ToString(), remember.IsChecked);

			ApiClient.BasisApiClient apiClient = new ApiClient.BasisApiClient(false, "");
			LoginResponse? response = await apiClient.Login(login, PassText.Text);

			if (response != null)
			{
				// Only status "0" counts as success. Any other status clears the fields and the
				// saved credentials.
				if (response.status == "0")
				{
					StaticAppData.SetApiToken(response.sessionId);

					Services.ActionLogger.LogAuthSuccess(login.ToString(), "***", remember.IsChecked, "Ручной ввод");

					if (remember.IsChecked)
					{
						try
						{
							Preferences.Set("isRemember", remember.IsChecked);
							Preferences.Set("Login", login);
							await SecureStorage.Default.SetAsync("Password", PassText.Text ?? "");
							// This drops the older Preferences copy so the password stays only in
							// SecureStorage. Errors here are swallowed, so the login still
							// completes without being remembered.
							Preferences.Remove("Password");
						}
						catch (Exception)
						{

						}
					}
					else
					{
						Preferences.Remove("Login");
						Preferences.Remove("Password");
						SecureStorage.Default.Remove("Password");
						Preferences.Remove("isRemember");
					}
					// The popup's result is the session id, while cancel returns string.Empty.
					await CloseAsync(response.sessionId);
				}
				else
				{
					Services.ActionLogger.LogAuthFailed(login.ToString(), "Неверный логин или пароль", "Ручной ввод");

					// The field resets and the snackbar are dispatched to the UI thread.
					await Application.Current.Dispatcher.DispatchAsync(async () =>
					{
						LoginText.Text = string.Empty;
						PassText.Text = string.Empty;
						Preferences.Remove("Login");
						Preferences.Remove("Password");
						SecureStorage.Default.Remove("Password");
						Preferences.Remove("isRemember");
						remember.IsChecked = false;

						await Application.Current.MainPage.DisplaySnackbar("Ошибка авторизации, проверьте логин и пароль");
					});

				}
			}
			else
			{
				Services.ActionLogger.LogAuthFailed(login.ToString(), "Нет ответа от сервера авторизации", "Ручной ввод");

				await Application.Current.Dispatcher.DispatchAsync(async () =>
				{
					LoginText.Text = string.Empty;
					PassText.Text = string.Empty;
					Preferences.Remove("Login");
					Preferences.Remove("Password");
					SecureStorage.Default.Remove("Password");
					Preferences.Remove("isRemember");
					remember.IsChecked = false;

					await Application.Current.MainPage.DisplaySnackbar("Ошибка авторизации, проверьте логин и пароль", duration: TimeSpan.FromSeconds(3));
				});
			}
		}
		catch (Exception ex)
		{
			Services.ActionLogger.LogAuthFailed(LoginText.Text ?? "", ex.Message, "Ручной ввод");
			// Any exception, network or otherwise, is shown to the user as a no-internet alert.
			ViewModels.Base.ViewModelBase.ShowNoInternetAlert();
		}
	}

	private async void CancelBtn_Clicked(object sender, EventArgs e)
	{
		Services.ActionLogger.LogAuthCancelled();
		await CloseAsync(string.Empty);
	}

	private void remember_CheckChanged(object sender, EventArgs e)
	{
		// Unchecking the box wipes saved credentials at once, without waiting for a login.
		if (!remember.IsChecked)
		{
			Preferences.Remove("Login");
			Preferences.Remove("Password");
			SecureStorage.Default.Remove("Password");
			Preferences.Remove("isRemember");
		}
	}

	private async void Popup_Opened(object sender, CommunityToolkit.Maui.Core.PopupOpenedEventArgs e)
	{
		try
		{
			Services.ActionLogger.LogAuthOpened();

			if (Preferences.Get("isRemember", false))
			{
				LoginText.Text = Preferences.Get("Login", 0).ToString();
				string? password = await SecureStorage.Default.GetAsync("Password");
				// Null means SecureStorage has no entry, so a password left in Preferences is used
				// and migrated.
				if (password == null)
				{
					password = Preferences.Get("Password", "");
					if (!string.IsNullOrEmpty(password))
					{
						await SecureStorage.Default.SetAsync("Password", password);
						Preferences.Remove("Password");
					}
				}
				PassText.Text = password;
				remember.IsChecked = Preferences.Get("isRemember", false);
			}
		}
		catch (Exception)
		{


		}
	}
}
