/*
 * Stores one JSON file per inventory under AppDataDirectory/drafts, holding the unsent scanned
 * items and the session token. Load returns a new empty draft when no file exists, and LoadAll
 * reads all inventory_*.json files. Save writes the draft, or deletes its file once the draft has
 * no items. ToRequest maps the items to the request body that DraftExportService sends.
 */
using galnotix.ApiClient.ApiModels;
using Newtonsoft.Json;

namespace galnotix.Services.LocalStorageService;

// Черновик инвентаризации: неотправленные сканы и токен сессии
public class InventoryDraft
{
    public int inventoryTitleId { get; set; }
    public string token { get; set; }
    public List<LocalScannedItem> items { get; set; } = new();
}

public static class DraftStorage
{
    static string Dir => Path.Combine(FileSystem.AppDataDirectory, "drafts");

    /// <summary>
    /// For example, id 42 maps to drafts/inventory_42.json, so each inventory id has one draft
    /// file.
    /// </summary>
    static string FileOf(int inventoryTitleId) => Path.Combine(Dir, $"inventory_{inventoryTitleId}.json");

    public static InventoryDraft Load(int inventoryTitleId) =>
        File.Exists(FileOf(inventoryTitleId))
            ? JsonConvert.DeserializeObject<InventoryDraft>(File.ReadAllText(FileOf(inventoryTitleId)))
            : new InventoryDraft { inventoryTitleId = inventoryTitleId };

    /// <summary>
    /// When the drafts folder does not exist yet, this returns an empty list instead of throwing.
    /// </summary>
    public static List<InventoryDraft> LoadAll() =>
        Directory.Exists(Dir)
            ? Directory.GetFiles(Dir, "inventory_*.json").Select(f => JsonConvert.DeserializeObject<InventoryDraft>(File.ReadAllText(f))).ToList()
            : new List<InventoryDraft>();

    // Пустой черновик удаляется
    public static void Save(InventoryDraft draft)
    {
        // An emptied draft leaves no file behind, so LoadAll never sees it again.
        if (draft.items.Count == 0)
        {
            if (File.Exists(FileOf(draft.inventoryTitleId))) File.Delete(FileOf(draft.inventoryTitleId));
            return;
        }
        // The folder is created only here, on the first non-empty save; CreateDirectory does
        // nothing when it already exists.
        Directory.CreateDirectory(Dir);
        File.WriteAllText(FileOf(draft.inventoryTitleId), JsonConvert.SerializeObject(draft));
    }

    public static AddDataToInventoryRequestModel ToRequest(IEnumerable<LocalScannedItem> items) => new()
    {
        items = items.Select(x => new AddDataToInventoryRequestModel.Item { type = x.type, data = x.data, naklDataId = x.naklDataId, addedAmount = x.addedAmount }).ToArray()
    };
}
