/*
 * Backs a marking report page: it loads the branch list, lets the user pick branch names, then
 * fetches marking figures for those branches and shows one line per branch. The constructor fills
 * Branches and FilialNames in the background. Show and SelectAllItems set SelectedFilialNames and
 * fill MarkingItems with placeholder lines that are still marked unloaded. GetReportData turns the
 * selected names back into branch ids, calls the report API and swaps the placeholders for real
 * lines on the UI dispatcher. Calls are expected in that order: branches load first, then a
 * selection is made, then data is requested.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using CommunityToolkit.Maui.Views;

using galnotix.ApiClient;
using galnotix.ApiClient.ApiModels.Reports;
using galnotix.ViewModels.Base;
using galnotix.Views.Popups;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace galnotix.ViewModels.Reports
{
    public class MarkingReportVIewModel : ReportPageViewModelBase
    {
        #region Properties
        /// <summary>
        /// Backing field for MarkingItems: one line per selected branch name, first as a
        /// placeholder and then as loaded data.
        /// </summary>
        private ObservableCollection<ReportLine> _MarkingItems;

        /// <summary>
        /// Every collection is created empty before the background load starts, so bindings never
        /// see null. The constructor returns before the branches arrive.
        /// </summary>
        public MarkingReportVIewModel(string token)
        {
            WebApiToken = token;
            SelectedBranches = new ObservableCollection<BranchesReportResponse.Item>();

            SelectedFilialNames = new ObservableCollection<string>();
            Branches = new ObservableCollection<BranchesReportResponse.Item>();
            FilialNames = new ObservableCollection<string>();
            MarkingItems = new ObservableCollection<ReportLine>();

            // The load runs on the thread pool and is not awaited. The continuation clears
            // IsLoading after the task ends, whether it returned early, succeeded or threw.
            Task.Run(async () =>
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

                    // Only a non-null response with status "0" and an items array counts as
                    // success. Any other response leaves both lists empty.
                    if (res != null && res.status == "0" && res.items != null)
                    {
                        Branches = new ObservableCollection<BranchesReportResponse.Item>(res.items);
                        // Names are de-duplicated and blank ones are dropped. For example, items
                        // named A, A, "" and B give [A, B]. Branches that share a name therefore
                        // show up as a single choice.
                        FilialNames = new ObservableCollection<string>(res.items.Select(x => x.branchName).Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList());
                        Services.ActionLogger.LogIndicatorBranchesLoaded("Маркировка", res.items.Length);
                    }
                    else
                    {
                        Branches = new ObservableCollection<BranchesReportResponse.Item>();
                        FilialNames = new ObservableCollection<string>();
                    }
                }
                catch (System.Exception)
                {
                    ShowNoInternetAlert();
                }
            }).ContinueWith(ob => IsLoading = false).ConfigureAwait(false);
        }

        public ObservableCollection<ReportLine> MarkingItems
        {
            get => _MarkingItems;
            set => Set(ref _MarkingItems, value);
        }

        private ObservableCollection<string> _FilialNames;
        public ObservableCollection<string> FilialNames
        {
            get => _FilialNames;
            set => Set(ref _FilialNames, value);
        }

        private ObservableCollection<string> _SelectedFilialNames;
        public ObservableCollection<string> SelectedFilialNames
        {
            get => _SelectedFilialNames;
            set => Set(ref _SelectedFilialNames, value);
        }


        #endregion

        #region Commands

        private ICommand _GetReportData;
        private ICommand _SelectAllItems;
        private ICommand _Show;

        /// <summary>
        /// The command parameter must be a Page that can host the popup; any other parameter does
        /// nothing. SelectedFilialNames and MarkingItems change only when the popup returns a
        /// List&lt;string&gt;.
        /// </summary>
        public ICommand Show
        {
            get
            {
                return _Show ??= new Command(async (object o) =>
                {
                    if (o is Microsoft.Maui.Controls.Page page)
                    {
                        var items = FilialNames?.ToArray() ?? Array.Empty<string>();
                        var result = await page.ShowPopupAsync(new SelectionPopup(items));
                        if (result != null && result is List<string> selectedBranches)
                        {
                            SelectedFilialNames = new ObservableCollection<string>(selectedBranches);
                            Services.ActionLogger.LogIndicatorBranchesSelected("Маркировка", selectedBranches.Count, selectedBranches, false);

                            // Each chosen name gets a placeholder with zero counts, empty dates
                            // and IsDataLoaded false. GetReportData later matches these
                            // placeholders by name and replaces them.
                            var newItems = new ObservableCollection<ReportLine>();
                            foreach (var branch in selectedBranches)
                            {
                                newItems.Add(new ReportLine(
                                    FilialName: branch,
                                    branchId: 0,
                                    dateActualRemains: string.Empty,
                                    qntNotDisposeDM: 0,
                                    qntNotConfirmedDM: 0,
                                    qntErrorDM: 0,
                                    qntNotifSupplier: 0,
                                    minDateNotConfirmedDM: string.Empty,
                                    minDateErrorDM: string.Empty,
                                    minDateNotifSupplier: string.Empty,
                                    diffDataQnt: 0,
                                    IsDataLoaded: false
                                ));
                            }
                            MarkingItems = newItems;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Selects every loaded branch name. It logs the selection with the all-selected flag set
        /// to true and builds the same kind of placeholders as Show.
        /// </summary>
        public ICommand SelectAllItems
        {
            get
            {
                return _SelectAllItems ??= new Command(async (object obj) =>
                {
                    // A fresh selection is assigned first and then filled one name at a time. If
                    // FilialNames is null, the selection ends up empty and MarkingItems is left
                    // unchanged.
                    SelectedFilialNames = new ObservableCollection<string>();
                    if (FilialNames != null)
                    {
                        foreach (var item in FilialNames)
                            SelectedFilialNames.Add(item);
                        Services.ActionLogger.LogIndicatorBranchesSelected("Маркировка", FilialNames.Count, FilialNames.ToList(), true);
                        MarkingItems = new ObservableCollection<ReportLine>(FilialNames.Select(branch => new ReportLine(branch, 0, string.Empty, 0, 0, 0, 0, string.Empty, string.Empty, string.Empty, 0, false)));
                    }
                });
            }
        }

        public ICommand GetReportData
        {
            get
            {
                return _GetReportData ??= new Command(async (object obj) =>
                {
                    // With no connection the command stops at once, and nothing is requested or
                    // logged.
                    if (!CheckInternetConnection())
                    {
                        IsLoading = false;
                        return;
                    }

                    try
                    {
                        // The request runs on the thread pool. The continuation clears IsLoading
                        // and then calls GetResult, which rethrows any exception from the inner
                        // task, so the await faults and the catch below handles it.
                        await Task.Run(async () =>
                        {
                            IsLoading = true;

                            // With an empty selection no request is made; the command only toggles
                            // IsLoading.
                            if (SelectedFilialNames != null && SelectedFilialNames.Count > 0)
                            {
                                // Names are mapped back to every branch that carries them. With
                                // selected [A] and branches {1:A, 2:A, 3:B}, SelectedBranches
                                // becomes branches 1 and 2, and ids [1, 2] are sent.
                                SelectedBranches = new ObservableCollection<BranchesReportResponse.Item>(Branches.Where(x => SelectedFilialNames.Contains(x.branchName)));

                                var branchIds = SelectedBranches.Select(x => x.branchId).ToArray();
                                var branchNames = SelectedBranches.Select(x => x.branchName).ToArray();

                                Services.ActionLogger.LogIndicatorReportDataRequested("Маркировка", branchIds, branchNames);

                                var api = new BasisApiClient(true, WebApiToken);
                                var response = await api.ReportGetMarking(branchIds);

                                // The same success test is used for the log entry and for deciding
                                // whether to rebuild the list.
                                bool success = response != null && response.status == "0" && response.items != null;
                                // The error text is null on success, "Статус" plus the status code
                                // when a response came back, and "Нет ответа" when the response is
                                // null.
                                Services.ActionLogger.LogIndicatorReportDataReceived("Маркировка", branchIds.Length, response?.items?.Length ?? 0, success, success ? null : response != null ? "Статус " + response.status : "Нет ответа");

                                if (success)
                                {
                                    var itemsToAdd = new List<ReportLine>();
                                    foreach (var item in response.items)
                                    {
                                        // A returned id with no matching branch yields a null
                                        // FilialName. Such a line matches no placeholder in the
                                        // merge below and is dropped.
                                        var branchName = Branches.FirstOrDefault(x => x.branchId == item.branchID)?.branchName;
                                        // Any date field equal to "1900-01-01" is displayed as
                                        // "-".
                                        itemsToAdd.Add(new ReportLine(
                                            FilialName: branchName,
                                            branchId: item.branchID,
                                            dateActualRemains: item.dateActualRemains == "1900-01-01" ? "-" : item.dateActualRemains,
                                            qntNotDisposeDM: item.qntNotDisposeDM,
                                            qntNotConfirmedDM: item.qntNotConfirmedDM,
                                            qntErrorDM: item.qntErrorDM,
                                            qntNotifSupplier: item.qntNotifSupplier,
                                            minDateNotConfirmedDM: item.minDateNotConfirmedDM == "1900-01-01" ? "-" : item.minDateNotConfirmedDM,
                                            minDateErrorDM: item.minDateErrorDM == "1900-01-01" ? "-" : item.minDateErrorDM,
                                            minDateNotifSupplier: item.minDateNotifSupplier == "1900-01-01" ? "-" : item.minDateNotifSupplier,
                                            diffDataQnt: item.diffDataQnt,
                                            IsDataLoaded: true
                                        ));
                                    }

                                    // The merge runs on the UI dispatcher because MarkingItems is
                                    // bound to the view. It keeps the placeholder order, replaces
                                    // each placeholder with every returned line of the same name,
                                    // and marks a placeholder with no match as loaded while
                                    // keeping its zeros. For example, placeholders [A, B] with two
                                    // lines for A become [A1, A2, B(loaded)].
                                    await Application.Current.Dispatcher.DispatchAsync(() =>
                                    {
                                        var newItems = new ObservableCollection<ReportLine>();
                                        foreach (var dummy in MarkingItems)
                                        {
                                            var found = itemsToAdd.Where(x => x.FilialName == dummy.FilialName).ToList();
                                            if (found.Any())
                                            {
                                                foreach (var f in found)
                                                    newItems.Add(f);
                                            }
                                            else
                                            {
                                                newItems.Add(dummy with { IsDataLoaded = true });
                                            }
                                        }
                                        MarkingItems = newItems;
                                    });
                                }
                            }
                        }).ContinueWith(o => { IsLoading = false; o.GetAwaiter().GetResult(); });
                    }
                    catch (System.Exception ex)
                    {
                        // Catches failures rethrown through the continuation. It logs the
                        // exception message with the current SelectedBranches count, shows the
                        // alert and clears IsLoading.
                        Services.ActionLogger.LogIndicatorReportDataReceived("Маркировка", SelectedBranches?.Count ?? 0, 0, false, ex.Message);
                        ShowNoInternetAlert();
                        IsLoading = false;
                        return;
                    }
                });
            }
        }

        /// <summary>
        /// A positional record, so the merge can copy a placeholder with `with`. IsDataLoaded
        /// defaults to true; only placeholders pass false.
        /// </summary>
        public record ReportLine(
        string? FilialName,
        int branchId,
        string dateActualRemains,
        int qntNotDisposeDM,
        int qntNotConfirmedDM,
        int qntErrorDM,
        int qntNotifSupplier,
        string minDateNotConfirmedDM,
        string minDateErrorDM,
        string minDateNotifSupplier,
        int diffDataQnt,
        bool IsDataLoaded = true);

        #endregion
    }
}
