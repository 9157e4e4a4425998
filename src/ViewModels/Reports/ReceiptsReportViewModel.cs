/*
 * Drives a receipts report page: it loads the branch list, lets the user choose branches by name,
 * and then fetches report lines for them. The constructor starts a background load that fills
 * Branches and the distinct FilialNames. Show and SelectAllItems set SelectedFilialNames and fill
 * ReceiptsItems with zeroed placeholder rows. GetReportData maps the selected names back to branch
 * ids, requests the data, and swaps each placeholder for the server lines whose branch name
 * matches it. The placeholder rows set the order and scope of the table, so a selection command
 * must run before GetReportData.
 */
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

    public class ReceiptsReportViewModel : ReportPageViewModelBase
    {
        private ObservableCollection<ReportLine> _ReceiptsItems;
        private ObservableCollection<string>? _FilialNames;
        private ObservableCollection<string>? _SelectedFilialNames;
        private ICommand _GetReportData, _SelectAllItems, _Show;

        public ReceiptsReportViewModel(string token)
        {
            // IsLoading is set before the collections exist so the page shows loading at once, and
            // every collection is non-null even if the load below fails.
            IsLoading = true;
            WebApiToken = token;
            SelectedBranches = new ObservableCollection<BranchesReportResponse.Item>();
            SelectedFilialNames = new ObservableCollection<string>();
            Branches = new ObservableCollection<BranchesReportResponse.Item>();
            FilialNames = new ObservableCollection<string>();
            ReceiptsItems = new ObservableCollection<ReportLine>();

            // This is fire-and-forget, so the constructor returns before the branches arrive.
            // ContinueWith clears IsLoading whether the task ends normally or after the catch.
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
                    // A response counts as valid only when its status is "0" and it has an items
                    // array. Anything else leaves both lists empty instead of keeping stale ones.
                    if (response is { status: "0", items: not null })
                    {
                        Branches = new ObservableCollection<BranchesReportResponse.Item>(response.items);
                        // Names are deduplicated and empty names dropped. Two branches named "X"
                        // therefore show as one choice, which GetReportData expands back to both
                        // ids.
                        FilialNames = new ObservableCollection<string>(
                                                                       response.items
                                                                       .Select(x => x.branchName)
                                                                       .Where(x => !string.IsNullOrEmpty(x))
                                                                       .Distinct()
                                                                       .ToList()
                                                                      );
                        ActionLogger.LogIndicatorBranchesLoaded("Приходы", response.items.Length);
                    }
                    else
                    {
                        Branches = new ObservableCollection<BranchesReportResponse.Item>();
                        FilialNames = new ObservableCollection<string>();
                    }
                }
                catch (Exception)
                {
                    ViewModelBase.ShowNoInternetAlert();
                }
            })
            .ContinueWith((ob) =>
            {
                IsLoading = false;
            })
            .ConfigureAwait(false);
    }



        public ObservableCollection<ReportLine> ReceiptsItems
        {
            get => _ReceiptsItems;
            set => Set(ref _ReceiptsItems, value);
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
        public ICommand Show => _Show ??= new Microsoft.Maui.Controls.Command(async (o) =>
        {
            if (o is Microsoft.Maui.Controls.Page page)
            {
                // With no names loaded, the popup gets an empty array.
                var search = FilialNames?.ToArray() ?? [];
                var result = await page.ShowPopupAsync(new SelectionPopup(search));
                // A null result leaves the selection and the table as they were, and so does any
                // result that is not a List<string>.
                if (result is not null)
                {
                    if (result is List<string> list)
                    {
                        SelectedFilialNames = new ObservableCollection<string>(list);
                        // Логируем выбор филиалов
                        ActionLogger.LogIndicatorBranchesSelected("Приходы", list.Count, list, false);
                        // Обнуляем содержимое таблицы, чтобы была пауза до ответа от сервера, пользователь видел что все обновляется
                        var selection = new ObservableCollection<ReportLine>();
                        foreach (var filial in list)
                        {
                            // The last argument false marks the row as not yet loaded; its numbers
                            // are zero and its date empty.
                            selection.Add(new ReportLine(filial, 0, 0, string.Empty, 0, 0, 0, false));
                        }
                        ReceiptsItems = selection;
                    }
                }
            }
        });
        public ICommand SelectAllItems => _SelectAllItems ??= new Microsoft.Maui.Controls.Command(async (obj) =>
        {
            // The selection is replaced with a new collection, not cleared, so bindings to
            // SelectedFilialNames see a property change.
            SelectedFilialNames = new ObservableCollection<string>();
            if (FilialNames != null)
            {
                foreach (var name in FilialNames)
                {
                    SelectedFilialNames.Add(name);
                }
                // Логируем выбор всех филиалов
                ActionLogger.LogIndicatorBranchesSelected("Приходы", FilialNames.Count, FilialNames.ToList(), true);
                // This builds the same placeholder rows as Show does, one per known branch name.
                ReceiptsItems = new ObservableCollection<ReportLine>(FilialNames.Select(filial => new ReportLine(filial, 0, 0, string.Empty, 0, 0, 0, false)));
            }
        });
        public ICommand GetReportData => _GetReportData ??= new Microsoft.Maui.Controls.Command(async (obj) =>
        {
            // Without a connection the command stops here; no request is made and the table keeps
            // its placeholders.
            if (!ViewModelBase.CheckInternetConnection())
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
                        // Отбираем branchID по выбранным названиям SelectedFilialNames
                        SelectedBranches = new ObservableCollection<BranchesReportResponse.Item>(
                            Branches.Where(x => SelectedFilialNames.Contains(x.branchName)));
                        var branchIds = SelectedBranches.Select(x => x.branchId).ToArray();
                        var branchNames = SelectedBranches.Select(x => x.branchName).ToArray();
                        // Логируем запрос данных (ID и названия филиалов подряд)
                        ActionLogger.LogIndicatorReportDataRequested("Приходы", branchIds, branchNames);
                        var api = new BasisApiClient(true, WebApiToken);
                        var output = await api.ReportGetReceipts(branchIds);
                        // The same status "0" plus non-null items rule as the branch load decides
                        // success. On failure the table is left untouched.
                        var success = output is { status: "0", items: not null };
                        ActionLogger.LogIndicatorReportDataReceived(
                            "Приходы", 
                            branchIds.Length, 
                            output?.items?.Length ?? 0, 
                            success, 
                            success ? null : (output != null ? "Статус " + output.status : "Нет ответа"));
                        if (success)
                        {
                            var itemsToAdd = new List<ReportLine>();
                            foreach (var item in output.items)
                            {
                                // If the id is not in Branches, the name is null and the line can
                                // only match a placeholder with the same name.
                                var filialName = Branches.FirstOrDefault(x => x.branchId == item.branchID)?.branchName;
                                // The seven-argument call leaves IsDataLoaded at its default true.
                                // The sum is rounded to one decimal with Math.Round's default
                                // to-even rule, so 1234.56 becomes 1234.6.
                                itemsToAdd.Add(new ReportLine(filialName, item.branchID, item.qntUnaccepted, item.minDateUnaccepted, Math.Round(item.sumRoznUnaccepted, 1), item.qntDiffNakl, item.qntDiffPos));
                            }
                            // Обновляем ТОЛЬКО выбранные пользователем элементы (не добавляем новые)
                            await Microsoft.Maui.Controls.Application.Current.Dispatcher.DispatchAsync(() =>
                            {
                                // ReceiptsItems is read and replaced on the dispatcher thread, not
                                // on the Task.Run worker.
                                var updatedCollection = new ObservableCollection<ReportLine>();
                                foreach (var dummy in ReceiptsItems)
                                {
                                    // Matching is by name, so one placeholder can turn into
                                    // several rows. With placeholders A and B and server lines A1,
                                    // A2 and C, the result is A1, A2 and then B, and C is dropped.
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
                                        // Добавить элемент, для которого запрос не завершился успешно
                                        updatedCollection.Add(dummy with { IsDataLoaded = true });
                                    }
                                }
                                // The collection is replaced as a whole, which raises one property
                                // change instead of many collection changes.
                                ReceiptsItems = updatedCollection;
                            });
                        }
                    }
                })
                .ContinueWith((o) =>
                {
                    // This continuation runs on success and on fault alike, so IsLoading is
                    // cleared in both cases.
                    IsLoading = false;
                    // Re-raising the task's exception faults the awaited continuation, which is
                    // the only way a failure inside Task.Run reaches the catch below.
                    o.GetAwaiter().GetResult();
                });
            }
            catch (Exception ex)
            {
                // The count logged is the number of branches selected before the failure; zero
                // items are reported as received.
                ActionLogger.LogIndicatorReportDataReceived(
                    "Приходы", 
                    SelectedBranches?.Count ?? 0, 
                    0, 
                    false, 
                    ex.Message);
                ViewModelBase.ShowNoInternetAlert();
                // IsLoading is cleared here as well, since a failure before Task.Run starts, or in
                // the await itself, skips the continuation.
                IsLoading = false;
            }
        });

        /// <param name="QntUnaccepted">Не принято накладных</param>
        /// <param name="SumRoznUnaccepted">Не учтено на сумму, Лей</param>
        /// <param name="QntDiffNakl">Расхождения по накладным</param>
        /// <param name="QntDiffPos">Расхождения по позициям</param>
        public record ReportLine(
            string FilialName,
            int branchId,
            int qntUnaccepted,
            string minDateUnaccepted,
            double sumRoznUnaccepted,
            int qntDiffNakl,
            int qntDiffPos,
            bool IsDataLoaded = true
        );
    }
}
