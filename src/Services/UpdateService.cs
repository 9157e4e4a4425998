/*
 * Checks a JSON manifest for a newer build. If the user agrees, or the manifest forces the update,
 * it downloads the APK into the cache directory while a progress popup is shown, then hands the
 * file to the system to open. UpdateInfo is the manifest shape, and CheckForUpdatesAsync runs the
 * whole flow and reports results through alerts on the main page.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using Microsoft.Maui.Storage;

namespace galnotix.Services;

/// <summary>
/// Manifest model read by GetFromJsonAsync; the attributes map the camelCase JSON keys onto these
/// properties.
/// </summary>
public class UpdateInfo
{
    [JsonPropertyName("versionCode")]
    public int VersionCode { get; set; }

    [JsonPropertyName("latestVersion")]
    public string LatestVersion { get; set; } = string.Empty;

    [JsonPropertyName("apkUrl")]
    public string ApkUrl { get; set; } = string.Empty;

    [JsonPropertyName("releaseNotes")]
    public string ReleaseNotes { get; set; } = string.Empty;

    [JsonPropertyName("forceUpdate")]
    public bool ForceUpdate { get; set; }
}

public static class UpdateService
{
    /// <summary>
    /// The environment variable overrides the default manifest address.
    /// </summary>
    private static string ManifestUrl => Environment.GetEnvironmentVariable("GALNOTIX_UPDATE_URL") ?? "https://api.pharmacy-backend.example/updates/weldavo.json";

    public static async Task CheckForUpdatesAsync(bool showNoUpdatesMessage)
    {
        var page = Application.Current.MainPage;
        Views.Popups.DownloadProgressPopup? popup = null;
        try
        {
            using var http = new HttpClient();
            var info = await http.GetFromJsonAsync<UpdateInfo>(ManifestUrl);
            // The installed build string must parse as an integer, and a parse failure lands in
            // the catch below. An update is offered only when the manifest's versionCode is
            // strictly greater.
            if (info == null || info.VersionCode <= int.Parse(AppInfo.Current.BuildString))
            {
                if (showNoUpdatesMessage)
                    await page.DisplayAlert("Обновление", "У вас установлена последняя версия приложения", "OK");
                return;
            }

            var message = $"Доступна новая версия {info.LatestVersion}\n\n{info.ReleaseNotes}";
            // A forced update shows a single button, so the only way on is the download.
            if (info.ForceUpdate)
                await page.DisplayAlert("Обновление", message, "Обновить");
            else if (!await page.DisplayAlert("Обновление", message, "Обновить", "Позже"))
                return;

            popup = new Views.Popups.DownloadProgressPopup();
            // Not awaited, so the download starts while the popup is showing.
            _ = page.ShowPopupAsync(popup);
            var filePath = Path.Combine(FileSystem.CacheDirectory, Path.GetFileName(new Uri(info.ApkUrl).LocalPath));
            // ResponseHeadersRead lets the body be read in chunks instead of buffered whole, which
            // is what drives the progress updates.
            using (var response = await http.GetAsync(info.ApkUrl, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();
                long total = response.Content.Headers.ContentLength ?? 0, done = 0;
                using var source = await response.Content.ReadAsStreamAsync();
                using var target = File.Create(filePath);
                var buffer = new byte[81920];
                int read;
                while ((read = await source.ReadAsync(buffer)) > 0)
                {
                    await target.WriteAsync(buffer.AsMemory(0, read));
                    done += read;
                    // Without a Content-Length the fraction stays 0. For example, 1,024,000 of
                    // 2,048,000 bytes gives 0.5 and "Загружено 1000 КБ из 2000 КБ".
                    popup.UpdateProgress(total > 0 ? (double)done / total : 0, $"Загружено {done / 1024} КБ из {total / 1024} КБ");
                }
            }
            await popup.CloseAsync();
            await Launcher.OpenAsync(new OpenFileRequest("Установка обновления", new ReadOnlyFile(filePath)));
        }
        catch (Exception)
        {
            // Failures stay silent for background checks; only a check started with
            // showNoUpdatesMessage reports them.
            if (popup != null)
                await popup.CloseAsync();
            if (showNoUpdatesMessage)
                await page.DisplayAlert("Обновление", "Не удалось проверить наличие обновлений", "OK");
        }
    }
}
