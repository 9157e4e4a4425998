/*
 * Drives a personal-orders report screen by keeping a branch list, a chosen set of branch names
 * and one report line per chosen branch. The token constructor starts a background load of
 * branches, which fills Branches and the distinct FilialNames. Show lets the user pick names in a
 * popup and builds zero-count placeholder lines for them. GetReportData then requests counts for
 * the selected branches over DaysCount days and merges the results into those placeholders.
 * GoToDetails opens a detail page for one line, and RemoveOther drops a line together with its
 * name from the selection.
 */
using galnotix.ApiClient;
using galnotix.ApiClient.ApiModels.Reports;
using galnotix.Services;
using galnotix.Views.Popups;
using galnotix.Views.Reports;
using galnotix.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace galnotix.ViewModels.Reports
{
    public class PersonalOrdersReportViewModel : ReportPageViewModelBase
    {
        ObservableCollection<string> _FilialNames;
        ObservableCollection<string> _SelectedFilialNames;
        ObservableCollection<string> _DaysForReport;
        ObservableCollection<PreReportLine> _PreReportLines;
        /// <summary>
        /// Kept as text to match the picker entries and parsed into a number only when a report or
        /// detail page is requested.
        /// </summary>
        string _DaysCount;

        /// <summary>
        /// Each command is built lazily on first read through ??= and reused on later reads.
        /// </summary>
        ICommand _GetReportData;
        ICommand _GoToDetails;
        ICommand _Show;
        ICommand _RemoveOther;

        /// <summary>
        /// Only DaysForReport is filled here; the token, DaysCount and the other collections stay
        /// unset.
        /// </summary>
        public PersonalOrdersReportViewModel()
        {
            DaysForReport = new ObservableCollection<string>();
            // Adds the strings "1" through "90", 90 entries in all.
            for (int i = 1; i < 91; i++)
                DaysForReport.Add(i.ToString());
        }

        public PersonalOrdersReportViewModel(string token)
        {
            WebApiToken = token;
            // Seven days is the default span until the user picks another.
            DaysCount = "7";
            PreReportLines = new ObservableCollection<PreReportLine>();
            DaysForReport = new ObservableCollection<string>();
            SelectedFilialNames = new ObservableCollection<string>();
            SelectedBranches = new ObservableCollection<BranchesReportResponse.Item>();
            Branches = new ObservableCollection<BranchesReportResponse.Item>();
            FilialNames = new ObservableCollection<string>();
            for (int i = 1; i < 91; i++)
                DaysForReport.Add(i.ToString());

            // Not awaited, so the constructor returns before branches arrive; Branches and
            // FilialNames are replaced from the background thread through their setters, and the
            // continuation clears IsLoading whether the load succeeded, failed or was skipped.
            Task.Run(
                async () =>
                {
                    if (!CheckInternetConnection())
                    {
                        IsLoading = false;
                        return;
                    }

                    IsLoading = true;
                    try
                    {
                        var apiClient = new BasisApiClient(true, WebApiToken);
                        var response = await apiClient.ReportBranches();
                        // Only status "0" with a non-null item array counts as success; any other
                        // reply leaves both lists empty.
                        if (response is { status: "0", items: not null })
                        {
                            Branches = new ObservableCollection<BranchesReportResponse.Item>(response.items);
                            // Null or empty names and duplicates are dropped, so items named "A",
                            // "A" and "" give the single entry "A".
                            FilialNames =
                                new ObservableCollection<string>(response.items.Select(x => x.branchName)
                                    .Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList());
                            ActionLogger.LogIndicatorBranchesLoaded("Персональные заказы", response.items.Length);
                        }
                        else
                        {
                            Branches = new ObservableCollection<BranchesReportResponse.Item>();
                            FilialNames = new ObservableCollection<string>();
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception, not only a network one, ends in the no-internet alert,
                        // and the lists keep the empty collections created above.
                        ShowNoInternetAlert();
                    }
                }).ContinueWith((ob) => { IsLoading = false; }).ConfigureAwait(false);
        }

        public ObservableCollection<PreReportLine> PreReportLines
        {
            get => _PreReportLines;
            set => Set(ref _PreReportLines, value);
        }

        public string DaysCount
        {
            get => _DaysCount;
            set => Set(ref _DaysCount, value);
        }

        public ObservableCollection<string> FilialNames
        {
            get => _FilialNames;
            set => Set(ref _FilialNames, value);
        }

        public ObservableCollection<string> DaysForReport
        {
            get => _DaysForReport;
            set => Set(ref _DaysForReport, value);
        }

        public ObservableCollection<string> SelectedFilialNames
        {
            get => _SelectedFilialNames;
            set => Set(ref _SelectedFilialNames, value);
        }

        /// <summary>
        /// Does nothing unless the command parameter is a Page, which is needed to host the popup.
        /// </summary>
        public ICommand Show => _Show ??= new Command(async o =>
        {
            if (o is Page page)
            {
                var itemsArr = FilialNames?.ToArray() ?? Array.Empty<string>();

                var selectedItems = await page.ShowPopupAsync(new SelectionPopup(itemsArr));
                // A dismissed popup gives null, and a result that is not a List<string> is also
                // ignored, so the earlier selection stays.
                if (selectedItems != null)
                {
                    if (selectedItems is List<string> list)
                    {
                        SelectedFilialNames = new ObservableCollection<string>(list);
                        ActionLogger.LogIndicatorBranchesSelected("Персональные заказы", list.Count, list, false);

                        var newList = new ObservableCollection<PreReportLine>();
                        foreach (var branchName in list)
                        {
                            // The id comes from the first branch with that name and falls back to
                            // 0 when none matches.
                            var id = Branches?.FirstOrDefault(b => b.branchName == branchName)?.branchId ?? 0;
                            // Placeholder lines have all counts at zero and IsDataLoaded false
                            // until a report request completes.
                            newList.Add(new PreReportLine(branchName, id, 0, 0, 0, 0, false));
                        }

                        // The whole collection is swapped rather than edited so the setter raises
                        // a change, and any counts loaded before are discarded.
                        PreReportLines = newList;
                    }
                }
            }
        });
        
        public ICommand GetReportData => _GetReportData ??= new Command(
            async (obj) =>
            {
                if (!CheckInternetConnection())
                {
                    IsLoading = false;
                    return;
                }

                try
                {
                    // The continuation rethrows the task's exception through GetResult, so
                    // failures inside the background work reach the catch below after IsLoading
                    // has been cleared.
                    await Task.Run(async () =>
                        {
                            IsLoading = true;
                            // With no selected names nothing is requested and the lines stay
                            // unchanged.
                            if (SelectedFilialNames is { Count: > 0 })
                            {
                                // Filtering by name means a name shared by several branches sends
                                // all of their ids.
                                SelectedBranches = new ObservableCollection<BranchesReportResponse.Item>(Branches
                                    .Where(x => SelectedFilialNames.Contains(x.branchName)));
                                var branchIds = SelectedBranches.Select(x => x.branchId).ToArray();
                                var branchNames = SelectedBranches.Select(x => x.branchName).ToArray();

                                // Text that does not parse falls back to one day: "7" gives 7 and
                                // "" gives 1.
                                int days = int.TryParse(DaysCount, out var d) ? d : 1;

                                ActionLogger.LogIndicatorReportDataRequested("Персональные заказы", branchIds, branchNames, new Dictionary<string, object>
                                {
                                    ["days"] = days
                                });

                                var apiClient = new BasisApiClient(true, WebApiToken);
                                var response = await apiClient.ReportGetPersonalOrders(branchIds, days);

                                // Counts are used only when status is "0" and both data and qnt
                                // are present.
                                var hasResponseData = response != null && response.status == "0" && response.data != null && response.data.qnt != null;
                                // The failure text is "Статус" with the returned status, or "Нет
                                // ответа" when there was no response at all.
                                ActionLogger.LogIndicatorReportDataReceived(
                                    "Персональные заказы",
                                    branchIds.Length,
                                    response?.data?.qnt?.Length ?? 0,
                                    hasResponseData,
                                    hasResponseData ? null : (response != null ? $"Статус {response.status}" : "Нет ответа"));

                                var itemsToAdd = new List<PreReportLine>();
                                if (hasResponseData)
                                {
                                    foreach (var item in response.data.qnt)
                                    {
                                        // The name is found by id; an id missing from Branches
                                        // gives a null name, and that line then matches no
                                        // placeholder and is dropped in the merge.
                                        var name = Branches.FirstOrDefault(x => x.branchId == item.branchID)?.branchName;
                                        itemsToAdd.Add(new PreReportLine(name, item.branchID, item.all, item.sale, item.expired, item.disable, true));
                                    }
                                }

                                // mark loaded on UI
                                await Application.Current.Dispatcher.DispatchAsync(() =>
                                {
                                    var newCollection = new ObservableCollection<PreReportLine>();
                                    // Each placeholder is replaced by every result with the same
                                    // name, or marked loaded with zero counts when none match, and
                                    // results without a placeholder are dropped. With placeholders
                                    // A and B and data only for A, the new list holds A with its
                                    // counts and B at zero.
                                    foreach (var dummy in PreReportLines)
                                    {
                                        var matched = itemsToAdd.Where(x => x.FilialName == dummy.FilialName).ToList();
                                        if (matched.Any())
                                        {
                                            foreach (var v in matched) newCollection.Add(v);
                                        }
                                        else
                                        {
                                            // The with expression copies the record and changes
                                            // only the flag, leaving the original line untouched.
                                            newCollection.Add(dummy with { IsDataLoaded = true });
                                        }
                                    }
                                    PreReportLines = newCollection;
                                });
                            }
                        }).ContinueWith(o => { IsLoading = false; o.GetAwaiter().GetResult(); }
                    );
                }
                catch (Exception e)
                {
                    // The failure is logged with the number of selected branches and zero received
                    // rows.
                    ActionLogger.LogIndicatorReportDataReceived("Персональные заказы", SelectedBranches?.Count ?? 0, 0, false, e.Message);
                    ShowNoInternetAlert();
                    IsLoading = false;
                }
            }
        );

        /// <summary>
        /// Any exception here is swallowed, so a failed navigation leaves the user on this page
        /// without notice.
        /// </summary>
        public ICommand GoToDetails => _GoToDetails ??= new Command(async o =>
        {
            try
            {
                if (o is PreReportLine line)
                {
                    // Same one-day fallback as GetReportData, so the detail page uses the span the
                    // report was built with.
                    int days = int.TryParse(DaysCount, out var d) ? d : 1;

                    ActionLogger.LogIndicatorDetailOpened("Персональные заказы", $"Заказы {line.FilialName}", new Dictionary<string, object>
                    {
                        ["branchId"] = line.branchId,
                        ["branchName"] = line.FilialName,
                        ["days"] = days
                    });

                    // Page creation and PushAsync run on the UI thread, and the detail view model
                    // gets the token, the chosen line and the day count.
                    await Application.Current.Dispatcher.DispatchAsync(async () =>
                    {
                        var page = new PersonalOrdersReportDetailDataPageView($"Заказы {line.FilialName}")
                        {
                            BindingContext = new PersonalOrdersReportDetailDataPageViewModel(WebApiToken, line, days)
                        };
                        await Application.Current.MainPage.Navigation.PushAsync(page);
                    });
                }
            }
            catch (Exception)
            {
            }
        });

        /// <summary>
        /// Both collections are copied, edited and reassigned so their setters raise changes;
        /// Remove takes out only the first equal entry.
        /// </summary>
        public ICommand RemoveOther => _RemoveOther ??= new Command((o) =>
        {
            if (o is PreReportLine line)
            {
                if (PreReportLines != null && PreReportLines.Contains(line))
                {
                    var newCollection = new ObservableCollection<PreReportLine>(PreReportLines);
                    newCollection.Remove(line);
                    PreReportLines = newCollection;
                }

                // Removing the name keeps the branch out of the next GetReportData request.
                if (SelectedFilialNames != null && SelectedFilialNames.Contains(line.FilialName))
                {
                    var newNames = new ObservableCollection<string>(SelectedFilialNames);
                    newNames.Remove(line.FilialName);
                    SelectedFilialNames = newNames;
                    ActionLogger.LogIndicatorBranchesSelected("Персональные заказы (скрыт филиал)", SelectedFilialNames.Count, SelectedFilialNames.ToList(), false);
                }
            }
        });

        /// <summary>
        /// As a record it compares by value, so Contains and Remove in RemoveOther match any line
        /// with equal fields, not only the same instance.
        /// </summary>
        public record PreReportLine(string FilialName, int branchId, int ordersCount, int saleCount,
            int expiredCount, int disableCount, bool IsDataLoaded = true);
    }
}
