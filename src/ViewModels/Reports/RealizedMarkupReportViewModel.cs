/*
 * Backs a realized markup report page. The constructor starts a background load of the branch list
 * and fills Branches and FilialNames. The Show and SelectAllItems commands set the selection and
 * seed MarkupItems with zero-valued placeholder rows. GetReportData requests figures for the
 * selected branches and rebuilds MarkupItems from those placeholders on the UI dispatcher, so a
 * branch selection should be made first. IsLoading is set around both network calls.
 */
using CommunityToolkit.Maui.Views;
using galnotix.ApiClient;
using galnotix.ApiClient.ApiModels.Reports;
using galnotix.Services;
using galnotix.ViewModels.Base;
using galnotix.Views.Popups;
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Windows.Input;

namespace galnotix.ViewModels.Reports
{
    public class RealizedMarkupReportViewModel : ReportPageViewModelBase
    {
        #region Конструктор
        /// <summary>
        /// The collections are created before the background task starts, so bindings never see
        /// null. The task is not awaited, so the constructor returns before any branches arrive.
        /// </summary>
        public RealizedMarkupReportViewModel(string token)
        {
            WebApiToken = token;

            SelectedBranches = new ObservableCollection<BranchesReportResponse.Item>();
            SelectedFilialNames = new ObservableCollection<string>();
            Branches = new ObservableCollection<BranchesReportResponse.Item>();
            FilialNames = new ObservableCollection<string>();
            MarkupItems = new ObservableCollection<ReportLine>();

            Task.Run(async () =>
            {
                // With no connection the task returns early without calling the API, and the
                // continuation clears IsLoading again.
                if (!CheckInternetConnection())
                {
                    IsLoading = false;
                    return;
                }

                IsLoading = true;
                try
                {
                    var Client = new BasisApiClient(true, WebApiToken);
                    var response = await Client.ReportBranches();
                    // A response counts as successful only when status is "0" and items is not
                    // null.
                    if (response != null && response.status == "0" && response.items != null)
                    {
                        Branches = new ObservableCollection<BranchesReportResponse.Item>(response.items);
                        // Branch names are reduced to distinct, non-empty values. For example,
                        // names A, A, "" and B give the list [A, B].
                        FilialNames = new ObservableCollection<string>(
                            response.items.
                                Select(x => x.branchName).
                                Where(x => !string.IsNullOrEmpty(x)).
                                Distinct().
                                ToList());
                        ActionLogger.LogIndicatorBranchesLoaded("Реализованная наценка", response.items.Length);
                    }
                    else
                    {
                        // On an unsuccessful response the lists are replaced with empty ones, so
                        // the selection popup shows no choices.
                        Branches = new ObservableCollection<BranchesReportResponse.Item>();
                        FilialNames = new ObservableCollection<string>();
                    }
                }
                catch (Exception ex)
                {
                    // Every exception from the request is reported as a connectivity alert,
                    // whatever its cause.
                    ShowNoInternetAlert();
                }
            }).ContinueWith(ob =>
            {
                // Runs after the task finishes, including after an early return or a caught
                // exception.
                IsLoading = false;
            }).ConfigureAwait(false);
        }
        #endregion

        #region Поля
        private ObservableCollection<ReportLine> _MarkupItems;
        private ObservableCollection<string> _FilialNames;
        private ObservableCollection<string> _SelectedFilialNames;

        private ICommand _GetReportData;
        private ICommand _SelectAllItems;

        // Модальное окно выбора филиала.
        private ICommand _Show;
        #endregion

        #region Свойства

        public ObservableCollection<ReportLine> MarkupItems
        {
            get => _MarkupItems;
            set => Set(ref _MarkupItems, value);
        }

        // Для выбора филиала, все филиалы.
        public ObservableCollection<string> FilialNames
        {
            get { return _FilialNames; }
            set { Set(ref _FilialNames, value); }
        }

        // Для выбора филиала, выбранные филиалы.
        public ObservableCollection<string> SelectedFilialNames
        {
            get { return _SelectedFilialNames; }
            set { Set(ref _SelectedFilialNames, value); }
        }

        // Открытие модального окна выбора филиала.
        public ICommand Show => _Show ??=
            new Command(async o =>
            {
                // The command parameter must be a Page. Any other value does nothing.
                if (o is Page page)
                {
                    // The popup receives every known branch name, or an empty array when
                    // FilialNames is null.
                    var selectPopup =
                        await page.ShowPopupAsync(new SelectionPopup(FilialNames?.ToArray() ?? Array.Empty<string>()));

                    if (selectPopup != null)
                    {
                        // Only a List<string> result is applied. A null or differently typed
                        // result leaves the current selection and rows unchanged.
                        if (selectPopup is List<string> lstFilialNames)
                        {
                            SelectedFilialNames = new ObservableCollection<string>(lstFilialNames);
                            ActionLogger.LogIndicatorBranchesSelected("Реализованная наценка", lstFilialNames.Count, lstFilialNames, false);

                            // Each placeholder row carries the branch name, zeros and IsDataLoaded
                            // false. GetReportData later replaces these rows by matching on
                            // FilialName.
                            ObservableCollection<ReportLine> markupItems = new ObservableCollection<ReportLine>();
                            foreach (var item in lstFilialNames)
                            {
                                markupItems.Add(new ReportLine(item, 0, 0, 0, 0, 0, 0, 0, 0, false));
                            }

                            MarkupItems = markupItems;
                        }
                    }
                }
            });

        /// <summary>
        /// Selects every branch name and logs the selection with the all-selected flag set to true.
        /// If FilialNames is null, the selection ends up empty and MarkupItems is left as it was.
        /// </summary>
        public ICommand SelectAllItems => _SelectAllItems ??=
            new Command(async obj =>
            {
                SelectedFilialNames = new ObservableCollection<string>();
                if (FilialNames != null)
                {
                    foreach (var filialName in FilialNames)
                    {
                        SelectedFilialNames.Add(filialName);
                    }
                    ActionLogger.LogIndicatorBranchesSelected("Реализованная наценка", FilialNames.Count, FilialNames.ToList(), true);
                    MarkupItems = new ObservableCollection<ReportLine>(FilialNames.Select(item => new ReportLine(item, 0, 0, 0, 0, 0, 0, 0, 0, false)));
                }
            });

        // Событие кнопки Получить данные отчета.
        public ICommand GetReportData => _GetReportData ??=
            new Command(async obj =>
                {
                    if (!CheckInternetConnection())
                    {
                        IsLoading = false;
                        return;
                    }

                    try
                    {
                        // If the inner task throws, the exception is rethrown by the continuation
                        // below, so it reaches this await and the catch block.
                        await Task.Run(async () =>
                            {
                                IsLoading = true;
                                // Проверка выбрал ли кто-то филиалы в SelectedFilialNames.
                                if (SelectedFilialNames is not null && SelectedFilialNames.Count > 0)
                                {
                                    // Branches are picked by name. If two branches share a
                                    // selected name, both are included, so one name can produce
                                    // several ids.
                                    SelectedBranches = new ObservableCollection<BranchesReportResponse.Item>(
                                            Branches
                                            .Where(x => SelectedFilialNames.Contains(x.branchName)));

                                    // These ids are what the API receives. branchNames is used
                                    // only for logging.
                                    var branchIds = SelectedBranches.Select(x => x.branchId).ToArray();
                                    var branchNames = SelectedBranches.Select(x => x.branchName).ToArray();
                                    ActionLogger.LogIndicatorReportDataRequested("Реализованная наценка", branchIds, branchNames);

                                    var Client = new BasisApiClient(true, WebApiToken);
                                    var response = await Client.ReportGetRealizedMarup(branchIds);
                                    bool apiSuccess = response != null && response.status == "0" && response.items != null;
                                    // The error text is null on success. Otherwise it is a status
                                    // message when a response exists, or a no-response message
                                    // when the response is null.
                                    ActionLogger.LogIndicatorReportDataReceived("Реализованная наценка", branchIds.Length, response?.items?.Length ?? 0, apiSuccess, apiSuccess ? null : response != null ? $"Статус {response.status}" : "Нет ответа");
                                    if (apiSuccess)
                                    {
                                        var itemsToAdd = new List<ReportLine>();
                                        foreach (var item in response.items)
                                        {
                                            // The name is looked up by id in Branches. An id that
                                            // is not found gives a null name, and that row never
                                            // matches a placeholder below, so it is dropped.
                                            var branchName = Branches.FirstOrDefault(x => x.branchId == item.branchID)?.branchName;
                                            itemsToAdd.Add(new ReportLine(
                                                branchName,
                                                item.branchID,
                                                item.todayPlan,
                                                item.yesterdayPlan,
                                                item.yesterdayFact,
                                                item.thisWeekPlan,
                                                item.thisWeekFact,
                                                item.thisMonthToDatePlan,
                                                item.thisMonthToDateFact,
                                                true
                                            ));
                                        }

                                        // MarkupItems is bound to the view, so it is rebuilt on
                                        // the UI thread.
                                        await Application.Current.Dispatcher.DispatchAsync(() =>
                                        {
                                            var updatedItems = new ObservableCollection<ReportLine>();
                                            // The output follows the order of the current
                                            // placeholders. Each placeholder is replaced by all
                                            // returned rows with the same name, or kept with zeros
                                            // and marked as loaded. For example, with placeholders
                                            // A and B and data only for A, the result is A's real
                                            // row followed by B with zeros and IsDataLoaded true.
                                            foreach (var dummy in MarkupItems)
                                            {
                                                var match = itemsToAdd.Where(x => x.FilialName == dummy.FilialName).ToList();
                                                if (match.Any())
                                                {
                                                    foreach (var m in match)
                                                        updatedItems.Add(m);
                                                }
                                                else
                                                {
                                                    updatedItems.Add(dummy with { IsDataLoaded = true });
                                                }
                                            }
                                            // A new collection is assigned rather than changing
                                            // the old one, so the setter's change notification
                                            // refreshes the view.
                                            MarkupItems = updatedItems;
                                        });
                                    }
                                }
                            }).ContinueWith(ob =>
                            {
                                // IsLoading is cleared first. GetResult then rethrows any fault
                                // from the task so that the catch block sees it.
                                IsLoading = false;
                                ob.GetAwaiter().GetResult();
                            });
                    }
                    catch (Exception ex)
                    {
                        // Logs the failure against the number of selected branches, or 0 if none
                        // were chosen, before showing the alert.
                        ActionLogger.LogIndicatorReportDataReceived("Реализованная наценка", SelectedBranches?.Count ?? 0, 0, false, ex.Message);
                        ShowNoInternetAlert();
                        IsLoading = false;
                    }
                });
        #endregion

        #region Записи

        /// <summary>
        /// One row of the report. The `with` expression in GetReportData copies a placeholder and
        /// changes only IsDataLoaded. Rows are matched to placeholders by FilialName alone.
        /// </summary>
        public record ReportLine(
            string FilialName,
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

}
