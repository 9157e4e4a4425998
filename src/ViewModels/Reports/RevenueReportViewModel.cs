/*
 * Drives a revenue report page. On construction it loads the branch list in the background and
 * exposes the distinct branch names for selection. The user picks names through a popup or selects
 * all, and either way RevenueItems is filled with zeroed placeholder lines. GetReportData maps the
 * chosen names back to branch records, requests revenue by branch id, and then replaces the
 * placeholders with the returned lines on the dispatcher. Branches must be loaded and a selection
 * made first; with an empty selection GetReportData only toggles IsLoading.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Maui.Views;
using galnotix.ApiClient;
using galnotix.ApiClient.ApiModels.Reports;
using galnotix.Services;
using galnotix.Services.LocalStorageService;
using galnotix.Views.Popups;
using Microsoft.Maui.Dispatching;

namespace galnotix.ViewModels.Reports;

public class RevenueReportViewModel : ViewModels.Base.ReportPageViewModelBase
{
    /// <summary>
    /// The token is kept in WebApiToken and used for every API client built later. The constructor
    /// returns at once while the branch load runs on a thread-pool task.
    /// </summary>
    public RevenueReportViewModel(string token)
    {
        // Turning on the busy state here means it is already on when the constructor returns,
        // before the background task starts.
        IsLoading = true;

        WebApiToken = token;

        // Every collection starts empty so the commands and the page never see null while the
        // background load is still running.
        SelectedBranches = new ObservableCollection<BranchesReportResponse.Item>();
        SelectedFilialNames = new ObservableCollection<string>();
        Branches = new ObservableCollection<BranchesReportResponse.Item>();
        RevenueItems = new ObservableCollection<ReportLine>();
        FilialNames = new ObservableCollection<string>();
        // The task is not awaited, so its own try/catch handles failures. The continuation runs
        // whatever state the task ends in.
        Task.Run(async () =>
            {
                // When offline, the lists stay as the empty collections created above.
                if (!CheckInternetConnection())
                {
                    IsLoading = false;
                    return;
                }

                IsLoading = true;
                CanUserInteract = false;
                try
                {
                    BasisApiClient apiClient = new BasisApiClient(useToken: true, token: WebApiToken);
                    var branches = await apiClient.ReportBranches();
                    // A response is accepted only when it is non-null, its status is exactly "0"
                    // and its items are present; anything else resets the lists to empty.
                    if (branches != null && branches.status == "0" && branches.items != null)
                    {
                        Branches = new ObservableCollection<BranchesReportResponse.Item>(branches.items);
                        // Blank names and duplicates are dropped, so items named A, A and "" give
                        // FilialNames [A]. Because GetReportData matches by name, choosing A later
                        // requests both A branches.
                        FilialNames = new ObservableCollection<string>(branches.items.Select(x => x.branchName)
                            .Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList());
                        // The logged count is the raw item count, including duplicate and blank
                        // names.
                        ActionLogger.LogIndicatorBranchesLoaded("Выручка", branches.items.Length);
                    }
                    else
                    {
                        SelectedFilialNames = new ObservableCollection<string>();
                        Branches = new ObservableCollection<BranchesReportResponse.Item>();
                        FilialNames = new ObservableCollection<string>();
                    }
                }
                catch (Exception e)
                {
                    // Any exception, not only a network one, ends in the no-internet alert, and
                    // the lists keep whatever was assigned before the throw.
                    ShowNoInternetAlert();
                }
                finally
                {
                    CanUserInteract = true;
                }
            })
            .ContinueWith((ob) =>
            {
                // This clears the busy flag after success, failure or the early offline return
                // alike.
                IsLoading = false;
            })
            .ConfigureAwait(false);
    }


    /// <summary>
    /// Rows shown in the report. After a selection it holds placeholders with IsDataLoaded false,
    /// and GetReportData uses their order and names to build the final list.
    /// </summary>
    public ObservableCollection<ReportLine> RevenueItems
    {
        get => _RevenueItems;
        set => Set(ref _RevenueItems, value);
    }

    public ObservableCollection<string> FilialNames
    {
        get => _FilialNames;
        set => Set(ref _FilialNames, value);
    }


    /// <summary>
    /// Names the user has chosen; GetReportData filters Branches by membership in this collection.
    /// </summary>
    public ObservableCollection<string> SelectedFilialNames
    {
        get => _SelectedFilialNames;
        set => Set(ref _SelectedFilialNames, value);
    }

    #region Contained fields

    private ObservableCollection<ReportLine> _RevenueItems;
    private ObservableCollection<string> _FilialNames;
    private ObservableCollection<string> _SelectedFilialNames;
    /// <summary>
    /// Each command is created on first access and cached in its field, so later gets return the
    /// same instance.
    /// </summary>
    private ICommand _GetReportData;
    private ICommand _SelectAllItems;
    private ICommand _Show;

    #endregion

    #region Commands

    /// <summary>
    /// Does something only when the command parameter is a Page; any other parameter is ignored.
    /// </summary>
    public ICommand Show => _Show
                            ?? (_Show = new Command(async o =>
                            {
                                if (o is Page page)
                                {
                                    var items = FilialNames?.ToArray() ?? Array.Empty<string>();
                                    // The popup receives a snapshot array of the names. A null
                                    // result, or any result that is not a List<string>, leaves the
                                    // selection and rows unchanged.
                                    var res = await page.ShowPopupAsync(new SelectionPopup(items));
                                    if (res != null)
                                    {
                                        if (res is List<string> stringList)
                                        {
                                            SelectedFilialNames = new ObservableCollection<string>(stringList);
                                            ActionLogger.LogIndicatorBranchesSelected("Выручка", stringList.Count, stringList, false);
                                            // Each chosen name becomes a zeroed placeholder with
                                            // IsDataLoaded false, so figures loaded for an earlier
                                            // selection are discarded.
                                            var list = new ObservableCollection<ReportLine>();
                                            foreach (string s in stringList)
                                            {
                                                list.Add(new ReportLine(s, 0, 0, 0, 0, 0, 0, 0, 0, false));
                                            }

                                            RevenueItems = list;
                                        }
                                    }
                                }
                            }));

    public ICommand SelectAllItems => _SelectAllItems
                                      ?? (_SelectAllItems = new Command(async obj =>
                                      {
                                          // The selection is replaced by a fresh empty collection
                                          // before refilling, so names never accumulate across
                                          // repeated calls.
                                          SelectedFilialNames = new ObservableCollection<string>();
                                          await Task.Factory.StartNew(async () =>
                                          {
                                              // The busy flags, the filling of the selection and
                                              // the new rows are all set inside one dispatcher
                                              // callback.
                                              await Microsoft.Maui.Controls.Application.Current.Dispatcher.DispatchAsync(async () =>
                                              {
                                                  IsLoading = true;
                                                  CanUserInteract = false;

                                                  // Выделить все филиалы
                                                  if (FilialNames != null)
                                                  {
                                                      foreach (var item in FilialNames)
                                                      {
                                                          SelectedFilialNames.Add(item);
                                                      }
                                                      // The final argument is true here, while the popup
                                                      // path passes false.
                                                      ActionLogger.LogIndicatorBranchesSelected("Выручка", FilialNames.Count, FilialNames.ToList(), true);
                                                      // These are the same placeholders the popup path
                                                      // builds, one per known name.
                                                      RevenueItems = new ObservableCollection<ReportLine>(FilialNames.Select(s => new ReportLine(s, 0, 0, 0, 0, 0, 0, 0, 0, false)));
                                                  }

                                                  IsLoading = false;
                                                  CanUserInteract = true;
                                              });
                                          });
                                      }));

    public ICommand GetReportData => _GetReportData
                                     ?? (_GetReportData = new Command(async obj =>
                                     {
                                         // The connection is checked before any flag or request is
                                         // touched.
                                         if (!CheckInternetConnection())
                                         {
                                             IsLoading = false;
                                             return;
                                         }

                                         try
                                         {
                                             await Task.Run(async () =>
                                                 {
                                                     IsLoading = true;
                                                     if (SelectedFilialNames != null && SelectedFilialNames.Count > 0)
                                                     {
                                                         // Matching is by name, so selection [A] against
                                                         // branches {1:A, 2:A, 3:B} yields ids [1, 2].
                                                         SelectedBranches = new ObservableCollection<BranchesReportResponse.Item>(
                                                             Branches.Where(x => SelectedFilialNames.Contains(x.branchName))
                                                         );

                                                         var branchIds = SelectedBranches.Select(x => x.branchId).ToArray();
                                                         var branchNames = SelectedBranches.Select(x => x.branchName).ToArray();
                                                         ActionLogger.LogIndicatorReportDataRequested("Выручка", branchIds, branchNames);
                                                         BasisApiClient apiClient = new BasisApiClient(useToken: true, token: WebApiToken);
                                                         var response = await apiClient.ReportGetRevenue(branchIds);
                                                         // Success uses the same rule as the branch load: a
                                                         // non-null response, status "0" and non-null items.
                                                         var success = response != null && response.status == "0" && response.items != null;
                                                         // On failure the reason is a status message when a
                                                         // response arrived, or a separate message when the
                                                         // response was null.
                                                         ActionLogger.LogIndicatorReportDataReceived("Выручка", branchIds.Length, response?.items?.Length ?? 0, success, success ? null : response != null ? $"Статус {response.status}" : "Нет ответа");
                                                         if (success)
                                                         {
                                                             var itemsToAdd = new List<ReportLine>();
                                                             foreach (var item in response.items)
                                                             {
                                                                 // The display name is looked up by id in the full
                                                                 // Branches list. An id that is not found gives a
                                                                 // null name, which matches no placeholder, so that
                                                                 // line is dropped.
                                                                 var branch = Branches.FirstOrDefault(x => x.branchId == item.branchID);
                                                                 itemsToAdd.Add(new ReportLine(branch?.branchName, item.branchID, item.todayPlan, item.yesterdayPlan,
                                                                     item.yesterdayFact, item.thisWeekPlan, item.thisWeekFact, item.thisMonthToDatePlan, item.thisMonthToDateFact));
                                                             }
                                                             // The merge and the swap of RevenueItems run on the
                                                             // dispatcher.
                                                             await Microsoft.Maui.Controls.Application.Current.Dispatcher.DispatchAsync(() =>
                                                             {
                                                                 var newList = new ObservableCollection<ReportLine>();
                                                                 // Output order follows the placeholders. Each
                                                                 // placeholder is replaced by every returned line
                                                                 // with the same name; two branches named A give two
                                                                 // lines. If no line matches, the placeholder is kept
                                                                 // with IsDataLoaded set to true, so its row shows as
                                                                 // loaded with zeros.
                                                                 foreach (var dummy in RevenueItems)
                                                                 {
                                                                     var real = itemsToAdd.Where(x => x.FilialName == dummy.FilialName).ToList();
                                                                     if (real.Any())
                                                                     {
                                                                         foreach (var item in real)
                                                                         {
                                                                             newList.Add(item);
                                                                         }
                                                                     }
                                                                     else
                                                                     {
                                                                         newList.Add(dummy with { IsDataLoaded = true });
                                                                     }
                                                                    
                                                                 }

                                                                 RevenueItems = newList;
                                                             });
                                                         }
                                                     }
                                                 })
                                                 .ContinueWith(o => { IsLoading = false; o.GetAwaiter().GetResult(); });
                                         }
                                         catch (Exception e)
                                         {
                                             // The failure is logged with the selected branch
                                             // count and the exception message.
                                             ActionLogger.LogIndicatorReportDataReceived("Выручка", SelectedBranches?.Count ?? 0, 0, false, e.Message);
                                             ShowNoInternetAlert();
                                             IsLoading = false;
                                         }
                                     }));

    #endregion

    #region Record for report
    
    /// <summary>
    /// One report row. Being a record lets placeholders be copied with `with`. IsDataLoaded
    /// defaults to true, which lines from the API get; placeholders pass false explicitly.
    /// </summary>
    public record ReportLine(
        string? FilialName,
        int branchId,
        int todayPlan,
        int yesterdayPlan,
        int yesterdayFact,
        int thisWeekPlan,
        int thisWeekFact,
        int thisMonthToDatePlan,
        int thisMonthToDateFact,
        bool IsDataLoaded = true);

    #endregion
}
