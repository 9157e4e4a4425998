/*
 * Uploads saved inventory drafts that have items. Each draft is sent with the token stored in it.
 * On a reply with status "0", the draft is cleared and saved, which makes DraftStorage delete its
 * file. A final alert lists the uploaded inventories and how many drafts were left.
 */
using galnotix.ApiClient;
using galnotix.Services.LocalStorageService;
using galnotix.ViewModels.Base;

namespace galnotix.Services;

public static class DraftExportService
{
    // Отправляет все сохранённые черновики инвентаризаций, отправленные удаляет
    public static async Task ExportDraftsToServerAsync(Page page)
    {
        var drafts = DraftStorage.LoadAll().Where(d => d.items.Count > 0).ToList();
        if (drafts.Count == 0)
        {
            await page.DisplayAlert("Черновики", "Нет черновиков для выгрузки", "OK");
            return;
        }
        // This check runs only after drafts are found, so with nothing to upload the user sees the
        // no-drafts alert even when offline. When offline, CheckInternetConnection shows its own
        // alert.
        if (!ViewModelBase.CheckInternetConnection()) return;

        var sent = new List<string>();
        foreach (var draft in drafts)
        {
            try
            {
                var resp = await new BasisApiClient(true, draft.token).AddDataToInventory(draft.inventoryTitleId, DraftStorage.ToRequest(draft.items));
                // A null reply, any other status or an exception leaves the draft file in place
                // for the next export.
                if (resp != null && resp.status == "0")
                {
                    // The summary is built before Clear because it reads the draft's items.
                    sent.Add($"Инвентаризация №{draft.inventoryTitleId}: {InventoryQuantityHelper.CalculateSummary(draft.items, null).FormattedSummary}");
                    draft.items.Clear();
                    DraftStorage.Save(draft);
                }
            }
            catch (Exception ex)
            {
                ActionLogger.LogError(ex, "DraftExportService.ExportDraftsToServerAsync");
            }
        }

        var message = sent.Count > 0 ? "Выгружено:\n" + string.Join("\n", sent) : "Не удалось выгрузить черновики";
        // For example, with 3 drafts and 2 sent, a line reporting 1 not uploaded is added. With
        // none sent, only the failure text is shown.
        if (sent.Count > 0 && sent.Count < drafts.Count)
            message += $"\nНе выгружено черновиков: {drafts.Count - sent.Count}";
        await page.DisplayAlert("Черновики", message, "OK");
    }
}
