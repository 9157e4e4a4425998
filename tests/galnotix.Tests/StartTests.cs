/*
 * Covers app start on a headless phone: the main page tiles, menu switches kept across a restart,
 * login with and without remembering, and the update check. Phone.Restart quits and starts the app
 * over the same files, so these tests separate saved state from in-memory state. The update tests
 * rely on Phone's constructor setting the server's update version code to 1 unless newerUpdate is
 * passed.
 */
using Microsoft.Maui.Devices;
using Xunit;

namespace galnotix.Tests;

public class StartTests
{
    [Fact]
    public void MainPageShowsTilesAndMenuKeepsSwitchesAcrossRestart()
    {
        using var phone = new Phone();
        var screen = phone.Screen;
        Assert.Contains("Инвентаризация", screen);
        Assert.Contains("Места хранения", screen);
        Assert.Contains("Приемка накладных", screen);
        Assert.DoesNotContain("Индикаторная панель", screen);
        Assert.DoesNotContain("Потоковое сканирование", screen);

        screen = phone.Device.Tap("☰");
        Assert.Contains("Потоковое сканирование (off)", screen);
        Assert.Contains("Автообновление приложения (on)", screen);
        Assert.Contains("Выгрузить черновики", screen);
        // Both switches are moved away from their defaults. The check after the restart therefore
        // proves each one was saved and not reset.
        phone.Device.Toggle("Потоковое сканирование");
        phone.Device.Toggle("Автообновление приложения");
        Assert.DoesNotContain("Потоковое сканирование", phone.Device.Back());

        phone.Restart();
        screen = phone.Device.Tap("☰");
        Assert.Contains("Потоковое сканирование (on)", screen);
        Assert.Contains("Автообновление приложения (off)", screen);
    }

    [Fact]
    public void LoginRejectsWrongPasswordCancelsAndShowsIndicatorTile()
    {
        using var phone = new Phone();
        Assert.Contains("Ошибка авторизации, проверьте логин и пароль", phone.Login(password: "wrong"));
        // Cancel closes the login form without logging in, so neither the form nor the panel tile
        // remains.
        phone.Device.Tap("Отмена");
        Assert.DoesNotContain("Авторизоваться", phone.Screen);
        Assert.DoesNotContain("Индикаторная панель", phone.Screen);

        // A correct login afterwards brings up the panel tile.
        Assert.Contains("Индикаторная панель", phone.Login());
    }

    [Fact]
    public async Task RememberedLoginLogsInByItselfOnRestartUntilRefused()
    {
        using var phone = new Phone();
        phone.Login(remember: true);
        phone.Restart();
        Assert.Contains("Индикаторная панель", phone.Screen);

        // Changing the password in the server's data makes the automatic login at the next start
        // fail.
        phone.Server.Data.Users.Single(u => u.CustomerId == 1001).Password = "changed"; // refused: the remembered login is forgotten
        phone.Restart();
        Assert.DoesNotContain("Индикаторная панель", phone.Screen);
        // After the refusal, no saved password may remain in secure storage.
        Assert.Null(await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("Password"));
    }

    [Fact]
    public void NewerVersionIsOfferedDownloadedAndOpened()
    {
        using var phone = new Phone(newerUpdate: true);
        phone.Sees("Доступна новая версия 1.1");
        phone.Device.Answer("Обновить");
        // The last URI handed to the system is the downloaded file. Its name and its length of
        // 262144 bytes are checked.
        var apk = HeadlessDeviceState.OpenedUris.Last();
        Assert.EndsWith("weldavo-2.apk", apk);
        Assert.Equal(262144, new FileInfo(apk).Length);

        phone.Device.Tap("☰");
        phone.Device.Tap("Проверить обновления");
        // Stopping the server after the offer is shown makes the next request fail.
        phone.Server.Stop(); // the download fails: the popup closes
        var screen = phone.Device.Answer("Обновить");
        Assert.Contains("Не удалось проверить наличие обновлений", screen);
        // The failure message replaces the download progress, so the preparing text must be gone.
        Assert.DoesNotContain("Подготовка к скачиванию", screen);
    }

    [Fact]
    public void CheckForUpdatesSaysNoneWhenNotNewer()
    {
        using var phone = new Phone();
        Assert.DoesNotContain("Доступна новая версия", phone.Screen);
        phone.Device.Tap("☰");
        Assert.Contains("У вас установлена последняя версия приложения", phone.Device.Tap("Проверить обновления"));
    }
}
