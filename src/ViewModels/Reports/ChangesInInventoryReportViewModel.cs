/*
 * Backs a report screen that shows inventory-change figures per branch. On construction it loads
 * the branch list in the background and derives the distinct branch names from it. The Show popup
 * or SelectAllItems then picks names and fills ChangesInInventoryItems with zeroed placeholder
 * rows, one per name. GetReportData must follow a selection: it maps the chosen names back to
 * branch ids, requests the report with DaysNoMove and DaysForBalanceRemains, and swaps each
 * placeholder for the returned lines with that branch name. IsLoading is raised during both
 * network calls and cleared by continuations whether they succeed or fail.
 */
using galnotix.Services;
using galnotix.ApiClient;
using galnotix.ApiClient.ApiModels.Reports;
using galnotix.ViewModels.Base;
using galnotix.Views.Popups;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using CommunityToolkit.Maui.Views;

namespace galnotix.ViewModels.Reports;

/// <summary>
/// The selection is held twice: SelectedFilialNames by name, and SelectedBranches, which is rebuilt
/// from those names only when report data is requested.
/// </summary>
public class ChangesInInventoryReportViewModel : ReportPageViewModelBase
{
    /// <summary>
    /// Rows shown in the report; before data arrives they are placeholders with IsDataLoaded false,
    /// and they fix the order and set of names that GetReportData fills in.
    /// </summary>
    private ObservableCollection<ReportLine>? _ChangesInInventoryItems;

    /// <summary>
    /// Day windows sent with the report request; the constructor sets them to 90 and 30 by default.
    /// </summary>
    private int _DaysNoMove;
    private int _DaysForBalanceRemains;

    /// <summary>
    /// Distinct, non-empty branch names taken from Branches; several branches may share one name.
    /// </summary>
    private ObservableCollection<string>? _FilialNames;
    private ObservableCollection<string>? _SelectedFilialNames;

    /// <summary>
    /// Command backing fields, each created once on first access by its property below.
    /// </summary>
    private ICommand? _GetReportData;
    private ICommand? _SelectAllItems;
    private ICommand? _Show;

    public ChangesInInventoryReportViewModel(string token)
    {
        WebApiToken           = token;
        SelectedBranches      = new ObservableCollection<BranchesReportResponse.Item>();
        SelectedFilialNames   = new ObservableCollection<string>();
        Branches              = new ObservableCollection<BranchesReportResponse.Item>();
        FilialNames           = new ObservableCollection<string>();
        DaysNoMove            = 90;
        DaysForBalanceRemains = 30;

        ChangesInInventoryItems = new ObservableCollection<ReportLine>();

        // The load is not awaited, so the constructor returns at once and Branches and FilialNames
        // are filled in later; the ContinueWith clears IsLoading after the task ends, including
        // after the early return or a caught exception.
        _ = Task.Run(async () =>
        {
            if (!CheckInternetConnection())
            {
                IsLoading = false;
                return;
            }

            IsLoading = true;
            try
            {
                var api = new BasisApiClient(true, WebApiToken);
                var res = await api.ReportBranches();

                // Only a status of "0" with non-null items counts as success; any other answer
                // leaves empty lists, so no names can be offered for selection.
                if (res != null && res.status == "0" && res.items != null)
                {
                    Branches = new ObservableCollection<BranchesReportResponse.Item>(res.items);
                    // Example: branch names A, A, empty and B give FilialNames A, B.
                    FilialNames = new ObservableCollection<string>(
                        res.items
                            .Select(x => x.branchName)
                            .Where(x => !string.IsNullOrEmpty(x))
                            .Distinct()
                            .ToList());
                    ActionLogger.LogIndicatorBranchesLoaded("Изменение товарного запаса", res.items.Length);
                }
                else
                {
                    Branches = new ObservableCollection<BranchesReportResponse.Item>();
                    FilialNames = new ObservableCollection<string>();
                }
            }
            catch (Exception)
            {
                // Any failure of the request is shown as a connection problem, and the lists keep
                // their earlier values.
                ShowNoInternetAlert();
            }
        }).ContinueWith(_ => { IsLoading = false; }).ConfigureAwait(false);
    }

    public ObservableCollection<ReportLine>? ChangesInInventoryItems
    {
        get => _ChangesInInventoryItems;
        set => Set(ref _ChangesInInventoryItems, value);
    }

    public int DaysNoMove
    {
        get => _DaysNoMove;
        set => Set(ref _DaysNoMove, value);
    }

    public int DaysForBalanceRemains
    {
        get => _DaysForBalanceRemains;
        set => Set(ref _DaysForBalanceRemains, value);
    }

    public ObservableCollection<string>? FilialNames
    {
        get => _FilialNames;
        set => Set(ref _FilialNames, value);
    }

    public ObservableCollection<string>? SelectedFilialNames
    {
        get => _SelectedFilialNames;
        set => Set(ref _SelectedFilialNames, value);
    }

    public ICommand Show =>
        _Show ??= new Command(async o =>
        {
            // The command expects the calling Page as its parameter; with anything else it does
            // nothing.
            if (o is Page page)
            {
                var items = FilialNames?.ToArray() ?? Array.Empty<string>();
                var popup = new SelectionPopup(
                    Items: items);
                var result = await page.ShowPopupAsync(popup);

                // Dismissing the popup, or getting a result that is not a List<string>, leaves
                // both the selection and the rows unchanged.
                if (result != null)
                {
                    if (result is List<string> selectedItems)
                    {
                        SelectedFilialNames = new ObservableCollection<string>(selectedItems);
                        ActionLogger.LogIndicatorBranchesSelected("Изменение товарного запаса", selectedItems.Count, selectedItems, isSelectAll: false);

                        // Each chosen name gets one zeroed row with IsDataLoaded false, replacing
                        // any earlier report rows, so data has to be requested again.
                        var ItemList = new ObservableCollection<ReportLine>();
                        foreach (var item in selectedItems)
                        {
                            ItemList.Add(new ReportLine(
                                FilialName: item,
                                week4All: 0,
                                week1: 0,
                                week2: 0,
                                week3: 0,
                                week4: 0,
                                uQntNoMove: 0,
                                sumRoznNoMove: 0,
                                uQntBalanceRemains: 0,
                                sumRoznuQntBalanceRemains: 0,
                                isUseAutoOrder: false,
                                oborotRozn: 0,
                                ostRoznForBegin: 0,
                                ostRoznForEnd: 0,
                                TKOday: 0,
                                isASNA_BDN_Need: false,
                                surplusuQntASNA_BDN_Need: 0,
                                surplusSumRoznASNA_BDN_Need: 0,
                                IsDataLoaded: false));
                        }
                        ChangesInInventoryItems = ItemList;
                    }
                }
            }
        });

    /// <summary>
    /// Selects every name in FilialNames and builds placeholder rows the same way Show does,
    /// without a popup; if FilialNames is null, the selection is only cleared.
    /// </summary>
    public ICommand SelectAllItems =>
        _SelectAllItems ??= new Command(async obj =>
        {
            SelectedFilialNames = new ObservableCollection<string>();
            if (FilialNames != null)
            {
                foreach (string item in FilialNames)
                {
                    SelectedFilialNames.Add(item);
                }
                ActionLogger.LogIndicatorBranchesSelected("Изменение товарного запаса", FilialNames.Count, FilialNames.ToList(), isSelectAll: true);
                ChangesInInventoryItems = new ObservableCollection<ReportLine>(FilialNames.Select(item => new ReportLine(item, 0, 0, 0, 0, 0, 0, 0, 0, 0, false, 0, 0, 0, 0, false, 0, 0, IsDataLoaded: false)));
            }
        });

    public ICommand GetReportData =>
        _GetReportData ??= new Command(async obj =>
        {
            // Without a connection the command returns before any selection check or request.
            if (!CheckInternetConnection())
            {
                IsLoading = false;
                return;
            }

            try
            {
                // The ContinueWith clears IsLoading and then rethrows any exception of the task
                // through GetResult, so an error inside the worker still reaches the catch below.
                await Task.Run(async () =>
                {
                    IsLoading = true;
                    // With no names selected, the task only toggles IsLoading and the rows stay as
                    // they are.
                    if (SelectedFilialNames != null && SelectedFilialNames.Count > 0)
                    {
                        // Names map back to branches by equality, so a name shared by two branches
                        // selects both ids.
                        SelectedBranches = new ObservableCollection<BranchesReportResponse.Item>(
                            Branches.Where(x => SelectedFilialNames.Contains(x.branchName)));

                        var branchIds = SelectedBranches.Select(x => x.branchId).ToArray();
                        var branchNames = SelectedBranches.Select(x => x.branchName).ToArray();
                        ActionLogger.LogIndicatorReportDataRequested("Изменение товарного запаса", branchIds, branchNames,
                            new System.Collections.Generic.Dictionary<string, object?>
                            {
                                { "daysNoMove", DaysNoMove },
                                { "daysForBalanceRemains", DaysForBalanceRemains }
                            });
                        var api = new BasisApiClient(true, WebApiToken);
                        var res = await api.ReportGetChangesInInventory(branchIds, DaysNoMove, DaysForBalanceRemains);

                        // On failure the rows keep their placeholders with IsDataLoaded false.
                        bool success = res != null && res.status == "0" && res.items != null;
                        ActionLogger.LogIndicatorReportDataReceived("Изменение товарного запаса", branchIds.Length, res?.items?.Length ?? 0,
                            success, success ? null : (res != null ? $"Статус {res.status}" : "Нет ответа"));

                        if (success)
                        {
                            var itemsToAdd = new List<ReportLine>();
                            foreach (var item in res!.items!)
                            {
                                // The name is looked up by id in the full branch list; an unknown
                                // id gives a null name, and such a line matches no placeholder
                                // below.
                                var filialName = Branches.FirstOrDefault(x => x.branchId == item.branchID)?.branchName;
                                // Quantities and sums are rounded to one decimal, so 12.34 becomes
                                // 12.3; week counts and TKOday pass through unchanged.
                                itemsToAdd.Add(new ReportLine(
                                    FilialName: filialName,
                                    week4All: item.week4All,
                                    week1: item.week1,
                                    week2: item.week2,
                                    week3: item.week3,
                                    week4: item.week4,
                                    uQntNoMove: Math.Round(item.uQntNoMove, 1),
                                    sumRoznNoMove: Math.Round(item.sumRoznNoMove, 1),
                                    uQntBalanceRemains: Math.Round(item.uQntBalanceRemains, 1),
                                    sumRoznuQntBalanceRemains: Math.Round(item.sumRoznuQntBalanceRemains, 1),
                                    isUseAutoOrder: item.isUseAutoOrder,
                                    oborotRozn: Math.Round(item.oborotRozn, 1),
                                    ostRoznForBegin: Math.Round(item.ostRoznForBegin, 1),
                                    ostRoznForEnd: Math.Round(item.ostRoznForEnd, 1),
                                    TKOday: item.TKOday,
                                    isASNA_BDN_Need: item.isASNA_BDN_Need,
                                    surplusuQntASNA_BDN_Need: Math.Round(item.surplusuQntASNA_BDN_Need, 1),
                                    surplusSumRoznASNA_BDN_Need: Math.Round(item.surplusSumRoznASNA_BDN_Need, 1),
                                    IsDataLoaded: true));
                            }
                            // The row list is replaced on the application dispatcher rather than
                            // on the worker thread.
                            await Application.Current!.Dispatcher.DispatchAsync(() =>
                            {
                                var ItemList = new ObservableCollection<ReportLine>();
                                // Placeholder order drives the result: each placeholder is
                                // replaced by every received line with its name, possibly several,
                                // or is kept when none arrived; received lines whose name has no
                                // placeholder are dropped.
                                foreach (var dummy in ChangesInInventoryItems!)
                                {
                                    var matches = itemsToAdd.Where(x => x.FilialName == dummy.FilialName).ToList();
                                    if (matches.Any())
                                    {
                                        foreach (var match in matches)
                                            ItemList.Add(match);
                                    }
                                    else
                                    {
                                        // with copies the record and changes only the flag, so the
                                        // row shows as loaded with zero values.
                                        ItemList.Add(dummy with
                                        {
                                            IsDataLoaded = true
                                        });
                                    }
                                }
                                ChangesInInventoryItems = ItemList;
                            });
                        }
                    }
                }).ContinueWith(o => { IsLoading = false; o.GetAwaiter().GetResult(); });
            }
            catch (Exception ex)
            {
                // Failures are logged with the number of branches last selected and zero received
                // lines, then shown as a connection alert.
                ActionLogger.LogIndicatorReportDataReceived("Изменение товарного запаса",
                    SelectedBranches?.Count ?? 0, 0, false, ex.Message);
                ShowNoInternetAlert();
                IsLoading = false;
            }
        });

    // Класс для информации
    public record ReportLine(
        string FilialName,
        int week4All,
        int week1,
        int week2,
        int week3,
        int week4,
        double uQntNoMove,
        double sumRoznNoMove,
        double uQntBalanceRemains,
        double sumRoznuQntBalanceRemains,
        bool isUseAutoOrder,
        double oborotRozn,
        double ostRoznForBegin,
        double ostRoznForEnd,
        double TKOday,
        bool isASNA_BDN_Need,
        double surplusuQntASNA_BDN_Need,
        double surplusSumRoznASNA_BDN_Need,
        bool IsDataLoaded = true);
}
