/*
 * Appends one text line per user action or error to actions.log in the app data folder. Each
 * public Log method packs its arguments into an anonymous object and calls Write. Write names the
 * line after the calling method through CallerMemberName, serializes the object with
 * Newtonsoft.Json, and appends the line under a shared lock. CurrentSessionToken is static state
 * that StaticAppData.SetApiToken fills.
 */
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace galnotix.Services;

public static class ActionLogger
{
    private static readonly object _lock = new();

    public static string CurrentSessionToken { get; set; }

    private static void Write(object values, [CallerMemberName] string action = null)
    {
        // The whole body is inside try, so a bad path, a full disk or a serialization exception is
        // swallowed. The caller keeps running and that entry is lost.
        try
        {
            // Each line holds the local time, the action and compact JSON of the values. For
            // example, LogAutoUpdateToggled(true) writes <time> LogAutoUpdateToggled
            // {"enabled":true}. Null members are written as null, and serialization happens before
            // the lock is taken.
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {action} {JsonConvert.SerializeObject(values)}";
            // AppendAllText creates actions.log on first use and appends after that. The static
            // lock makes appends from this process run one at a time, so two lines never
            // interleave.
            lock (_lock)
                File.AppendAllText(Path.Combine(FileSystem.AppDataDirectory, "actions.log"), line + Environment.NewLine);
        }
        catch { }
    }

    /// <summary>
    /// Methods with no data pass an empty object, which serializes as {}, so the line still carries
    /// the action name.
    /// </summary>
    public static void LogAppStart() => Write(new { });
    public static void LogAuthOpened() => Write(new { });
    public static void LogAuthAttempt(string login, bool remember) => Write(new { login, remember });
    public static void LogAuthSuccess(string login, string token, bool remember, string source) => Write(new { login, remember, source });
    public static void LogAuthFailed(string login, string reason, string source) => Write(new { login, reason, source });
    public static void LogAuthCancelled() => Write(new { });
    public static void LogContinuousScanToggled(bool enabled, string source) => Write(new { enabled, source });
    public static void LogAutoUpdateToggled(bool enabled) => Write(new { enabled });
    /// <summary>
    /// A null exception gives error null instead of throwing, thanks to ex?.Message. Only the
    /// message is kept, not the stack trace.
    /// </summary>
    public static void LogError(Exception ex, string context) => Write(new { context, error = ex?.Message });

    /// <summary>
    /// The nullable arrays and lists become JSON null or JSON arrays. Here success defaults to
    /// true, while the other methods in this group that take success require it.
    /// </summary>
    public static void LogApnTitlesLoaded(string[]? naklIds, int count, List<string>? details, bool success = true, string? error = null) => Write(new { naklIds, count, details, success, error });
    public static void LogApnDocumentOpened(int naklTitleId, string docNumber, string customer, string docDate) => Write(new { naklTitleId, docNumber, customer, docDate });
    public static void LogApnDocumentDataLoaded(int naklTitleId, string naklData, int itemsCount, bool success, string? error = null) => Write(new { naklTitleId, naklData, itemsCount, success, error });
    public static void LogApnSaveRequested(int naklTitleId, string naklData, int count, List<string> values) => Write(new { naklTitleId, naklData, count, values });
    public static void LogApnSaveCompleted(int naklTitleId, string naklData, int count, bool success, string? error = null) => Write(new { naklTitleId, naklData, count, success, error });
    /// <summary>
    /// rawValue is logged exactly as the scanner read it.
    /// </summary>
    public static void LogApnItemScanned(int naklTitleId, string naklData, string rawValue, string barcodeType, string? productName, bool found, int scannedCount) => Write(new { naklTitleId, naklData, rawValue, barcodeType, productName, found, scannedCount });

    public static void LogStorageEntered(int branchId, int vitrines, int warehouses, int other) => Write(new { branchId, vitrines, warehouses, other });
    /// <summary>
    /// parentSavePlaceId is nullable and is written as null when not given.
    /// </summary>
    public static void LogStorageCreated(int branchId, int savePlaceId, string name, int savePlaceType, int? parentSavePlaceId, bool success, string? error) => Write(new { branchId, savePlaceId, name, savePlaceType, parentSavePlaceId, success, error });
    public static void LogStorageEdited(int branchId, int savePlaceId, string oldName, string newName, int savePlaceType, bool success, string? error) => Write(new { branchId, savePlaceId, oldName, newName, savePlaceType, success, error });
    public static void LogStorageDeleted(int branchId, int savePlaceId, string name, int savePlaceType, bool success, string? error) => Write(new { branchId, savePlaceId, name, savePlaceType, success, error });
    public static void LogStorageDetailsOpened(int branchId, int savePlaceId, string savePlaceName, int itemsCount) => Write(new { branchId, savePlaceId, savePlaceName, itemsCount });
    public static void LogStorageProductDeleted(int branchId, int savePlaceId, string savePlaceName, int regId, string productName, bool success, string? error) => Write(new { branchId, savePlaceId, savePlaceName, regId, productName, success, error });
    /// <summary>
    /// requested and succeeded together show a partial batch; for example, 5 and 3 leave a visible
    /// gap of 2. productNames becomes a JSON array.
    /// </summary>
    public static void LogStorageBatchProductsDeleted(int branchId, int savePlaceId, string savePlaceName, int requested, int succeeded, List<string> productNames, bool success, string? error) => Write(new { branchId, savePlaceId, savePlaceName, requested, succeeded, productNames, success, error });
    public static void LogStorageScanError(int branchId, int savePlaceId, string savePlaceName, string scannedValue, string errorTitle, string errorDetails) => Write(new { branchId, savePlaceId, savePlaceName, scannedValue, errorTitle, errorDetails });
    public static void LogStorageProductPickedFromDuplicates(int branchId, int savePlaceId, string scannedValue, int regId, string productName, int candidates) => Write(new { branchId, savePlaceId, scannedValue, regId, productName, candidates });
    public static void LogStorageProductScanned(int branchId, int savePlaceId, string savePlaceName, string scannedValue, string barcodeType, int regId, string productName, bool continuousMode) => Write(new { branchId, savePlaceId, savePlaceName, scannedValue, barcodeType, regId, productName, continuousMode });
    public static void LogStorageProductAdded(int branchId, int savePlaceId, string savePlaceName, int regId, string productName, bool success, string? error) => Write(new { branchId, savePlaceId, savePlaceName, regId, productName, success, error });
    public static void LogStorageBatchProductsAdded(int branchId, int savePlaceId, string savePlaceName, int requested, int succeeded, List<string> productNames, bool success, string? error) => Write(new { branchId, savePlaceId, savePlaceName, requested, succeeded, productNames, success, error });

    public static void LogIndicatorEntered() => Write(new { });
    public static void LogIndicatorReportOpened(string reportName, string reportKey) => Write(new { reportName, reportKey });
    public static void LogIndicatorBranchesLoaded(string reportName, int branchesCount) => Write(new { reportName, branchesCount });
    /// <summary>
    /// names is written as a JSON array of the names exactly as passed.
    /// </summary>
    public static void LogIndicatorBranchesSelected(string reportName, int count, List<string> names, bool isSelectAll) => Write(new { reportName, count, names, isSelectAll });
    /// <summary>
    /// parameters is optional. A dictionary serializes as a JSON object keyed by its string keys,
    /// and an omitted one appears as null.
    /// </summary>
    public static void LogIndicatorReportDataRequested(string reportName, int[] branchIds, string[] branchNames, IDictionary<string, object?>? parameters = null) => Write(new { reportName, branchIds, branchNames, parameters });
    public static void LogIndicatorReportDataReceived(string reportName, int branchesCount, int itemsCount, bool success, string? error) => Write(new { reportName, branchesCount, itemsCount, success, error });
    public static void LogIndicatorDetailOpened(string reportName, string detailTitle, Dictionary<string, object> parameters) => Write(new { reportName, detailTitle, parameters });
}
