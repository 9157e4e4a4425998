/*
 * Scans a QR code laid out as code|token|ids and opens the matching section with a view model
 * built from the token and ids. Code 269 gives StoragePage, 440 gives DocumentsPageView, and any
 * other accepted code gives InventoryPageView. The constructor's code limits which QR codes are
 * accepted; 0 allows 911, 269 or 440. On success the scanner removes itself from the stack;
 * otherwise an alert is shown and scanning resumes.
 */
using CameraScanner.Maui;
using galnotix.ViewModels;

namespace galnotix.Views.Common;

public partial class ScanQRPage : ContentPage
{
    readonly int _code; // 911 — инвентаризация, 269 — места хранения, 440 — приемка накладных, 0 — любой из трёх
    /// <summary>
    /// Ignores further detections from the moment one is taken until its alert is dismissed, or for
    /// good once navigation starts.
    /// </summary>
    bool _isProcessing;

    public ScanQRPage() : this(0)
    {
    }

    public ScanQRPage(int code)
    {
        InitializeComponent();
        _code = code;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        camera.CameraEnabled = true;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        camera.CameraEnabled = false;
    }

    void camera_OnDetectionFinished(object sender, OnDetectionFinishedEventArg e)
    {
        var text = e?.BarcodeResults?.FirstOrDefault()?.DisplayValue;
        if (_isProcessing || string.IsNullOrEmpty(text))
            return;
        _isProcessing = true;

        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // QR: <код>|<токен сессии>|<id>[,<id>...]
            var parts = text.Split('|');
            // Ids are trimmed and empty entries are dropped; for example, "440|t| 12, ,15" yields
            // 12 and 15.
            var ids = parts.Length == 3 ? parts[2].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) : Array.Empty<string>();
            // Only code 440 may carry several ids. Every id must parse as a positive int, so the
            // int.Parse calls below cannot fail.
            if (parts.Length != 3 || !int.TryParse(parts[0], out int code) || string.IsNullOrWhiteSpace(parts[1])
                || ids.Length == 0 || !ids.All(x => int.TryParse(x, out int id) && id > 0) || (code != 440 && ids.Length != 1))
            {
                await DisplayAlert("Ошибка", "Некорректный QR-код", "OK");
            }
            else if (_code != 0 ? code != _code : code is not (911 or 269 or 440))
            {
                await DisplayAlert("Ошибка", "Этот QR-код предназначен для другого раздела", "OK");
            }
            else
            {
                string token = parts[1].Trim();
                Page page = code switch
                {
                    269 => new StoragePage { BindingContext = new StorageViewModel(token, int.Parse(ids[0])) },
                    440 => new DocumentsPageView { BindingContext = new DocumentsViewModel(token, ids) },
                    _ => new InventoryPageView { BindingContext = new InventoryViewModel(token, int.Parse(ids[0])) }
                };
                await Navigation.PushAsync(page);
                // Removing the scanner after the push makes Back return to the page that opened
                // it.
                Navigation.RemovePage(this);
                // Returning here keeps _isProcessing true, so detections that arrive while the
                // page closes are ignored.
                return;
            }
            _isProcessing = false;
        });
    }
}
