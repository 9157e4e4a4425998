/*
 * Backs a cashier statistics report screen: construction loads the branch list in the background,
 * the user picks branch names in a popup or selects them all, and GetReportData requests
 * per-cashier figures for those branches and the date range, then publishes them as rows. Branches
 * holds full branch records while FilialNames holds their distinct non-empty names. Selections are
 * kept by name and mapped back to branch IDs only at request time, so matching depends on Branches
 * being loaded first. IsLoading is cleared in a continuation whether the work succeeded or not,
 * and each step is logged through ActionLogger.
 */
using CommunityToolkit.Maui.Views;
using galnotix.ApiClient;
using galnotix.ApiClient.ApiModels.Reports;
using galnotix.Services;
using galnotix.Views.Popups;
using Microsoft.Maui.Dispatching;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Input;

namespace galnotix.ViewModels.Reports
{
    public class CashierStatiscticsReportViewModel : Base.ReportPageViewModelBase
    {
        #region Fields
        /// <summary>
        /// Rows shown in the report; always replaced as a whole collection rather than edited in
        /// place, so bindings see one property change per update.
        /// </summary>
        private ObservableCollection<ReportLine> _CashiersItems;
        private DateTime _DateStart;
        private DateTime _DateEnd;
        private ObservableCollection<string> _FilialNames;
        private ObservableCollection<string> _SelectedFilialNames;
        /// <summary>
        /// Backing fields for the three commands, created on first access by their getters and
        /// reused afterwards.
        /// </summary>
        private ICommand _GetReportData;
        private ICommand _SelectAllItems;
        private ICommand _Show;
        #endregion
        /// <summary>
        /// The token is passed to every API client built here; branch loading starts but is not
        /// awaited, so the view model is returned while FilialNames may still be empty.
        /// </summary>
        public CashierStatiscticsReportViewModel(string token)
        {
            WebApiToken = token;
            SelectedBranches = new ObservableCollection<BranchesReportResponse.Item>();
            SelectedFilialNames = new ObservableCollection<string>();
            Branches = new ObservableCollection<BranchesReportResponse.Item>();
            FilialNames = new ObservableCollection<string>();
            // The default range covers the last month with the current time of day, e.g.
            // constructed on the 15th, DateStart falls on the 15th of the previous month.
            DateStart = DateTime.Now.AddMonths(-1);
            DateEnd = DateTime.Now;
            CashiersItems = new System.Collections.ObjectModel.ObservableCollection<ReportLine>();
            Task.Run(async () =>
            {
                // Проверяем интернет перед загрузкой филиалов (без алерта — просто не загружаем)
                if (!CheckInternetConnection())
                {
                    // Offline, the branch lists stay empty and no alert is shown; the popup will
                    // then offer no names.
                    IsLoading = false;
                    return;
                }

                IsLoading = true;
                try
                {
                    BasisApiClient client = new BasisApiClient(true, WebApiToken);
                    BranchesReportResponse getFilial = await client.ReportBranches();
                    // Status "0" counts as success; any other status, a null response or null
                    // items replace both lists with empty ones rather than keeping old values.
                    if (getFilial != null && getFilial.status == "0" && getFilial.items != null)
                    {
                        Branches = new ObservableCollection<BranchesReportResponse.Item>(getFilial.items);
                        // Names feed the selection popup, so empty names are dropped and
                        // duplicates collapsed; two branches sharing one name appear once here and
                        // are both picked in GetReportData.
                        FilialNames = new ObservableCollection<string>(getFilial.items.Select(x => x.branchName).Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList());
                        ActionLogger.LogIndicatorBranchesLoaded("Кассиры", getFilial.items.Length);
                    }
                    else
                    {
                        Branches = new ObservableCollection<BranchesReportResponse.Item>();
                        FilialNames = new ObservableCollection<string>();
                    }
                }
                catch (Exception)
                {
                    // Any exception during the branch request is reported to the user as a
                    // connectivity problem.
                    ShowNoInternetAlert();
                }
            }).ContinueWith(ob =>
            {
                // Runs after the load whether it returned early, succeeded or threw, so the
                // indicator does not stay on.
                IsLoading = false;
                return;
            }).ConfigureAwait(false);
        }

        #region prop
        public ObservableCollection<ReportLine> CashiersItems { get => _CashiersItems; set => Set(ref _CashiersItems, value); }
        public DateTime DateStart { get => _DateStart; set => Set(ref _DateStart, value); }
        public DateTime DateEnd { get => _DateEnd; set => Set(ref _DateEnd, value); }
        public ObservableCollection<string> FilialNames
        {
            get => _FilialNames;
            set => Set(ref _FilialNames, value);
        }
        public ObservableCollection<string> SelectedFilialNames
        {
            get => _SelectedFilialNames;
            set => Set(ref _SelectedFilialNames, value);
        }
        #endregion

        #region commands
        public ICommand Show
        {
            get
            {
                // Expects the current Page as the command parameter; any other parameter does
                // nothing.
                return _Show ?? (_Show = new Command(async (o) =>
                {
                    if (o is Page page)
                    {
                        // The popup receives an array of the current names, or an empty array if
                        // the list is null.
                        var result = await page.ShowPopupAsync(new SelectionPopup(FilialNames?.ToArray() ?? Array.Empty<string>()));

                        if (result != null)
                        {
                            // Only a List<string> result is used; a null or other result leaves
                            // the previous selection and rows untouched.
                            if (result is List<string> selectedList)
                            {
                                SelectedFilialNames = new ObservableCollection<string>(selectedList);

                                // Логирование выбора филиалов
                                ActionLogger.LogIndicatorBranchesSelected("Кассиры", selectedList.Count, selectedList, false);
                                
                                ObservableCollection<ReportLine> itemsCollection = new ObservableCollection<ReportLine>();
                                foreach (var filialname in selectedList)
                                { 
                                    // Each chosen name gets a zero-filled row with IsDataLoaded
                                    // false, so the grid lists the selection before any data is
                                    // requested.
                                    itemsCollection.Add(new ReportLine(filialname, 0, 0, string.Empty, 0, 0, 0, 0, false));
                                }
                                CashiersItems = itemsCollection;
                            }
                        }
                    }
                }));
            }
        }

        public ICommand SelectAllItems
        {
            get
            {
                return _SelectAllItems ?? (_SelectAllItems = new Command(async (obj) =>
                {
                    // A fresh collection is assigned instead of clearing the old one; if
                    // FilialNames is null the selection ends up empty and nothing is logged.
                    SelectedFilialNames = new ObservableCollection<string>();
                    if (FilialNames != null)
                    {
                        foreach (var _filialName in FilialNames)
                        {
                            SelectedFilialNames.Add(_filialName);
                        }

                        // Логирование "Выбрать все"
                        ActionLogger.LogIndicatorBranchesSelected("Кассиры", FilialNames.Count, FilialNames.ToList(), true);
                    }
                }));
            }
        }
        public ICommand GetReportData
        {
            get
            {
                return _GetReportData ?? (_GetReportData = new Command(async (obj) =>
                {
                    // Проверяем интернет ДО запуска индикатора и потока
                    if (!CheckInternetConnection())
                    {
                        // Checked before the worker starts, so offline there is no request and the
                        // indicator is not raised.
                        IsLoading = false;
                        return;
                    }

                    try
                    {
                        // The request runs off the UI thread; what is awaited here is the
                        // continuation attached below.
                        await Task.Run(async () =>
                   {
                       IsLoading = true;
                       // With nothing selected the worker finishes without a request and
                       // CashiersItems keeps its current rows.
                       if (SelectedFilialNames != null && SelectedFilialNames.Count > 0)
                       {
                           // Selected names are mapped back to branch records; every branch with a
                           // matching name is included, so one name can yield several IDs.
                           SelectedBranches = new ObservableCollection<BranchesReportResponse.Item>(Branches.Where(x => SelectedFilialNames.Contains(x.branchName)));
                           int[] selectedBranchIds = SelectedBranches.Select(x => x.branchId).ToArray();
                           string[] selectedBranchNames = SelectedBranches.Select(x => x.branchName).ToArray();
                           
                           // Логирование запроса данных
                           ActionLogger.LogIndicatorReportDataRequested(
                               "Кассиры", 
                               selectedBranchIds, 
                               selectedBranchNames, 
                               new Dictionary<string, object>
                               {
                                   { "dateStart", DateStart.ToString("yyyy-MM-dd") },
                                   { "dateEnd", DateEnd.ToString("yyyy-MM-dd") }
                               });

                           BasisApiClient client = new BasisApiClient(true, WebApiToken);
                           GetCashierStatisticsResponse response = await client.ReportGetCashiesStatisctics(selectedBranchIds, DateStart, DateEnd);
                           
                           // Логирование получения данных
                           bool isSuccess = response != null && response.status == "0" && response.items != null;
                           // The error text tells a non-zero status from a missing response;
                           // status "0" with null items also counts as failure and is reported
                           // with its status.
                           ActionLogger.LogIndicatorReportDataReceived(
                               "Кассиры", 
                               selectedBranchIds.Length, 
                               response?.items?.Length ?? 0, 
                               isSuccess, 
                               isSuccess ? null : (response != null ? $"Статус {response.status}" : "Нет ответа"));
                           // Список строк для батчевого добавления
                           var itemsToAdd = new System.Collections.Generic.List<ReportLine>();
                           // Only a successful response replaces the rows; on failure the previous
                           // rows remain on screen.
                           if (response != null && response.status == "0" && response.items != null)
                           {
                               foreach (var item in response.items)
                               {
                                   // Rows are labelled by finding the branch ID in Branches; an
                                   // unknown ID gives a null name, and such rows are dropped by
                                   // the grouping below.
                                   string filialName = Branches
                                       .FirstOrDefault(x => x.branchId == item.BranchID)?.branchName;

                                   // Figures are rounded to one decimal, e.g. 1234.56 becomes
                                   // 1234.6; exact ties go to the even digit under Math.Round's
                                   // default.
                                   itemsToAdd.Add(new ReportLine(
                                       filialName,
                                       item.BranchID,
                                       item.UserID,
                                       item.UserName,
                                       Math.Round(item.AverageCheck, 1),
                                       Math.Round(item.CashSum, 1),
                                       Math.Round(item.AverageCheckPos, 1),
                                       Math.Round(item.SumCumulativeTotal, 1),
                                       true
                                   ));
                               }

                               // Обновляем на UI один раз
                               await Microsoft.Maui.Controls.Application.Current.Dispatcher.DispatchAsync(() =>
                               {
                                   // Output follows the order of SelectedFilialNames, not the
                                   // server order, and rows whose name is not selected are left
                                   // out.
                                   var result = new ObservableCollection<ReportLine>();

                                   foreach (var filialName in SelectedFilialNames)
                                   {
                                       var itemsForFilial = itemsToAdd
                                           .Where(x => x.FilialName == filialName)
                                           .ToList();

                                       // Selected branches without cashier data still get one zero
                                       // row, marked IsDataLoaded true because the request did
                                       // complete.
                                       if (itemsForFilial.Any())
                                       {
                                           // Добавляем только элементы с данными
                                           foreach (var item in itemsForFilial)
                                               result.Add(item);
                                       }
                                       else
                                       {
                                           // Добавляем placeholder для филиалов без данных
                                           result.Add(new ReportLine(
                                               filialName,
                                               0,
                                               0,
                                               string.Empty,
                                               0,
                                               0,
                                               0,
                                               0,
                                               true
                                           ));
                                       }
                                   }

                                   // Assigned inside the dispatcher call so the bound collection
                                   // is swapped on the UI thread in one step.
                                   CashiersItems = result;
                               });
                           }
                       }
                   }).ContinueWith(o =>
                   {
                       // The flag is cleared first so the indicator stops even on failure;
                       // GetResult then rethrows the worker's exception, which sends the outer
                       // await into the catch below.
                       IsLoading = false;
                       o.GetAwaiter().GetResult();
                   });
                    }
                    catch (Exception ex)
                    {
                        // Логирование ошибки загрузки данных
                        ActionLogger.LogIndicatorReportDataReceived(
                            "Кассиры", 
                            SelectedBranches?.Count ?? 0, 
                            0, 
                            false, 
                            ex.Message);

                        // Any failure in the worker, server or parsing included, is logged with
                        // the count of the last selected branches and shown as a connectivity
                        // alert.
                        ShowNoInternetAlert();
                        IsLoading = false;
                    }
                }));
            }
        }

        #endregion

        #region records
        /// <summary>
        /// итем единицы отчёта по кассирам
        /// </summary>
        /// <param name="FilialName">наименование филиала</param>
        /// <param name="branchId">филиал</param>
        /// <param name="userId">код кассира</param>
        /// <param name="UserName">ФИО кассира</param>
        /// <param name="AverageCheck">Средний чек, ₽ в наличном расчете (выручка без учета наличных средств (информационный параметр, при расчетах не учитывается))/количество чеков в наличном расчете</param>
        /// <param name="CashSum">Выручка с собой и за столиком(с учетом наличных средств, единиц и веса, для заказов касса + кабинет) без учета скидок и наценок. Возвраты выручки не учитываются</param>
        /// <param name="AverageCheckPos">Средний чек, ₽ в пересчете на одну лицевую позицию(позиции одинакового наименования, но с отличием в мод.заказа не считаются разными, красные пробки тоже не учитываются)</param>
        /// <param name="SumCumulativeTotal">Выручка с учетом сумм по Скидкам и Наценкам из Бонусной программы и Вручную(список настраивается пользователем в конфигурации, игнорируются сопутствующие продажи с БП и ручные скидки(обычно добавляются для корректировки при закрытии чека)</param>
        public record ReportLine(string FilialName, int branchId, int userId, string UserName, double AverageCheck, double CashSum, double AverageCheckPos, double SumCumulativeTotal, bool IsDataLoaded = true);
        #endregion
    }
}
