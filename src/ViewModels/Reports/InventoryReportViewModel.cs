namespace galnotix.ViewModels.Reports
{
    using galnotix.ApiClient;
    using galnotix.ApiClient.ApiModels.Reports;
    using galnotix.Services;
    using galnotix.ViewModels.Base;
    using galnotix.Views.Popups;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;

    /// <summary>
    /// Stock report page. It uses the same placeholder-then-merge flow as the other reports, sends
    /// months before expiration as its only request parameter, and has no select-all command.
    /// </summary>
    public class InventoryReportViewModel : ReportPageViewModelBase
    {
        private ObservableCollection<ReportLine> _InventoryItems;
        private ObservableCollection<string>? _FilialNames;
        private ObservableCollection<string>? _SelectedFilialNames;
        private double _MonthCount = 1;
        private ICommand _GetReportData, _Show;

        public InventoryReportViewModel(string token)
        {
            // IsLoading is set before the background load starts, so the page shows as loading
            // immediately. The continuation below clears it whatever the outcome.
            IsLoading = true;
            WebApiToken = token;
            SelectedBranches = new ObservableCollection<BranchesReportResponse.Item>();
            SelectedFilialNames = new ObservableCollection<string>();
            Branches = new ObservableCollection<BranchesReportResponse.Item>();
            FilialNames = new ObservableCollection<string>();
            InventoryItems = new ObservableCollection<ReportLine>();

            _ = Task.Run(async () =>
            {
                if (!ViewModelBase.CheckInternetConnection())
                {
                    IsLoading = false;
                    return;
                }
                IsLoading = true;
                try
                {
                    var api = new BasisApiClient(true, WebApiToken);
                    var response = await api.ReportBranches();
                    // The pattern requires status "0" and non-null items. Any other answer leaves
                    // both lists empty.
                    if (response is { status: "0", items: not null })
                    {
                        Branches = new ObservableCollection<BranchesReportResponse.Item>(response.items);
                        // Empty and duplicate names are dropped from the display list, while
                        // Branches keeps every item.
                        FilialNames = new ObservableCollection<string>(response.items.Select(x => x.branchName).Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList());
                        ActionLogger.LogIndicatorBranchesLoaded("Товарные запасы", response.items.Length);
                    }
                    else
                    {
                        Branches = new ObservableCollection<BranchesReportResponse.Item>();
                        FilialNames = new ObservableCollection<string>();
                    }
                }
                catch (Exception)
                {
                    // Any exception shows the no-internet alert and leaves the empty lists from
                    // the constructor in place.
                    ViewModelBase.ShowNoInternetAlert();
                }
            })
            .ContinueWith((ob) =>
            {
                IsLoading = false;
            })
            .ConfigureAwait(false);
        }

        public ObservableCollection<ReportLine> InventoryItems
        {
            get => _InventoryItems;
            set => Set(ref _InventoryItems, value);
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
        /// <summary>Количество месяцев до истечения срока годности (1–12)</summary>
        public double MonthCount
        {
            get => _MonthCount;
            set => Set(ref _MonthCount, value);
        }
        public ICommand Show => _Show ??= new Command(async (o) =>
        {
            if (o is Page page)
            {
                var result = await page.ShowPopupAsync(new SelectionPopup(FilialNames?.ToArray() ?? []));
                // A null or non-list popup result leaves the current selection and rows unchanged.
                if (result is List<string> list)
                {
                    SelectedFilialNames = new ObservableCollection<string>(list);
                    ActionLogger.LogIndicatorBranchesSelected("Товарные запасы", list.Count, list, false);
                    var selection = new ObservableCollection<ReportLine>();
                    foreach (var filial in list)
                    {
                        // The placeholder has branchId 0, an empty pharmacy type and IsDataLoaded
                        // false until the report arrives.
                        selection.Add(new ReportLine(filial, 0, string.Empty, 0, 0, 0, 0, 0, 0, 0, false));
                    }
                    InventoryItems = selection;
                }
            }
        });
        public ICommand GetReportData => _GetReportData ??= new Command(async (obj) =>
        {
            if (!ViewModelBase.CheckInternetConnection())
            {
                IsLoading = false;
                return;
            }
            try
            {
                // The continuation clears IsLoading and then rethrows the task's exception, so the
                // await faults into the catch block.
                await Task.Run(async () =>
                {
                    IsLoading = true;
                    // With nothing selected, no request is sent and only IsLoading is toggled.
                    if (SelectedFilialNames != null && SelectedFilialNames.Count > 0)
                    {
                        // Name matching sends every branch ID that shares a selected name.
                        SelectedBranches = new ObservableCollection<BranchesReportResponse.Item>(
                            Branches.Where(x => SelectedFilialNames.Contains(x.branchName)));
                        var branchIds = SelectedBranches.Select(x => x.branchId).ToArray();
                        var branchNames = SelectedBranches.Select(x => x.branchName).ToArray();
                        // The cast truncates toward zero, so 2.9 months is sent as 2.
                        int months = (int)MonthCount;
                        ActionLogger.LogIndicatorReportDataRequested("Товарные запасы", branchIds, branchNames, new Dictionary<string, object>
                        {
                            ["monthBeforeExpiration"] = months
                        });
                        var api = new BasisApiClient(true, WebApiToken);
                        var output = await api.ReportGetInventory(branchIds, months);
                        var success = output is { status: "0", items: not null };
                        ActionLogger.LogIndicatorReportDataReceived(
                            "Товарные запасы",
                            branchIds.Length,
                            output?.items?.Length ?? 0,
                            success,
                            success ? null : (output != null ? "Статус " + output.status : "Нет ответа"));
                        if (success)
                        {
                            var itemsToAdd = new List<ReportLine>();
                            foreach (var item in output.items)
                            {
                                // A branchID missing from Branches yields a null name. Such lines
                                // match no placeholder and are dropped in the merge.
                                var filialName = Branches.FirstOrDefault(x => x.branchId == item.branchID)?.branchName;
                                // Positional arguments follow the record order. IsDataLoaded takes
                                // its default of true.
                                itemsToAdd.Add(new ReportLine(filialName, item.branchID, item.typePharmacy, item.qntNeedAssort, item.qntExcessPriceJV, item.uQntBrak, item.uQntExpiringSrokG, item.sumRoznExpiringSrokG, item.uQntExpiredSrokG, item.sumRoznExpiredSrokG));
                            }
                            // This runs on the UI thread because the bound collection is read and
                            // replaced here.
                            await Application.Current.Dispatcher.DispatchAsync(() =>
                            {
                                var updatedCollection = new ObservableCollection<ReportLine>();
                                // Placeholder order is kept. Each placeholder becomes all lines
                                // with its name, or keeps its zeros and is marked as loaded when
                                // none came back.
                                foreach (var dummy in InventoryItems)
                                {
                                    var existing = itemsToAdd.Where(x => x.FilialName == dummy.FilialName).ToList();
                                    if (existing.Any())
                                    {
                                        foreach (var item in existing)
                                        {
                                            updatedCollection.Add(item);
                                        }
                                    }
                                    else
                                    {
                                        updatedCollection.Add(dummy with { IsDataLoaded = true });
                                    }
                                }
                                InventoryItems = updatedCollection;
                            });
                        }
                    }
                })
                .ContinueWith((o) =>
                {
                    IsLoading = false;
                    o.GetAwaiter().GetResult();
                });
            }
            catch (Exception ex)
            {
                ActionLogger.LogIndicatorReportDataReceived("Товарные запасы", SelectedBranches?.Count ?? 0, 0, false, ex.Message);
                ViewModelBase.ShowNoInternetAlert();
                IsLoading = false;
            }
        });

        public record ReportLine(
            string FilialName, int branchId, string typePharmacy, int qntNeedAssort, int qntExcessPriceJV,
            double uQntBrak, double uQntExpiringSrokG, double sumRoznExpiringSrokG, double uQntExpiredSrokG,
            double sumRoznExpiredSrokG, bool IsDataLoaded = true);
    }
}
