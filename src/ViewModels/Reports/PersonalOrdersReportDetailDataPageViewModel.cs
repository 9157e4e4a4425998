/*
 * Loads the personal orders of one branch for a detail page. The full constructor stores the token
 * and day count, then starts a background task that loads the branch list and then requests orders
 * for the branch of the given report line over that many days. The results are placed into bound
 * observable properties, and the outcome is logged.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using galnotix.ApiClient;
using galnotix.ApiClient.ApiModels.Reports;
using galnotix.ViewModels.Base;

namespace galnotix.ViewModels.Reports;

public class PersonalOrdersReportDetailDataPageViewModel : ReportPageViewModelBase
{
    #region Properties
    /// <summary>
    /// Token used by both API clients created during the load.
    /// </summary>
    private string? _ApiToken;

    private ObservableCollection<string>? _FilialNames;
    public ObservableCollection<string>? FilialNames
    {
        get => _FilialNames;
        set => Set(ref _FilialNames, value);
    }

    private ObservableCollection<string>? _SelectedFilialNames;
    public ObservableCollection<string>? SelectedFilialNames
    {
        get => _SelectedFilialNames;
        set => Set(ref _SelectedFilialNames, value);
    }

    private ObservableCollection<GetPersonalOrdersResponse.Order>? _Orders;
    public ObservableCollection<GetPersonalOrdersResponse.Order>? Orders
    {
        get => _Orders;
        set => Set(ref _Orders, value);
    }

    /// <summary>
    /// Number of days sent with the orders request; the full constructor overwrites the default of
    /// 1.
    /// </summary>
    private int _DaysCount = 1;

    /// <summary>
    /// Leaves every collection null and starts no loading.
    /// </summary>
    public PersonalOrdersReportDetailDataPageViewModel() { }
    public PersonalOrdersReportDetailDataPageViewModel(string apiToken, PersonalOrdersReportViewModel.PreReportLine reportLine, int daysCount)
    {
        _ApiToken = apiToken;
        _DaysCount = daysCount;

        SelectedFilialNames = new ObservableCollection<string>();
        Branches = new ObservableCollection<BranchesReportResponse.Item>();
        FilialNames = new ObservableCollection<string>();
        Orders = new ObservableCollection<GetPersonalOrdersResponse.Order>();

        // The task is not awaited, so the constructor returns before any data arrives.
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
                var api = new BasisApiClient(true, _ApiToken);
                var res = await api.ReportBranches();

                if (res != null && res.status == "0" && res.items != null)
                {
                    Branches = new ObservableCollection<BranchesReportResponse.Item>(res.items);
                    FilialNames = new ObservableCollection<string>(res.items.Select(x => x.branchName).Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList());
                }
                else
                {
                    Branches = new ObservableCollection<BranchesReportResponse.Item>();
                    FilialNames = new ObservableCollection<string>();
                }

                var apiOrders = new BasisApiClient(true, _ApiToken);
                // A null reportLine makes the request for branch id 0.
                var branchId = reportLine?.branchId ?? 0;
                var responseOrders = await apiOrders.ReportGetPersonalOrders(new[] { branchId }, _DaysCount);

                // Orders are replaced only when the response carries an orders array; otherwise
                // the empty collection from the constructor stays.
                if (responseOrders?.data?.orders != null)
                {
                    Orders = new ObservableCollection<GetPersonalOrdersResponse.Order>(responseOrders.data.orders.ToList());
                }

                // Success depends only on status "0", not on whether any orders came back.
                bool success = responseOrders != null && responseOrders.status == "0";
                // The log label uses the branch name when there is one and "Детализация"
                // otherwise. The count is 1 because exactly one branch id was sent.
                Services.ActionLogger.LogIndicatorReportDataReceived("Персональные заказы: " + (reportLine?.FilialName ?? "Детализация"), 1, responseOrders?.data?.orders?.Length ?? 0, success, success ? null : responseOrders != null ? "Статус " + responseOrders.status : "Нет ответа");
            }
            catch (System.Exception ex)
            {
                Services.ActionLogger.LogIndicatorReportDataReceived("Персональные заказы: " + (reportLine?.FilialName ?? "Детализация"), 1, 0, false, ex.Message);
                ViewModels.Base.ViewModelBase.ShowNoInternetAlert();
            }
            finally
            {
                // Clears IsLoading after both success and exception. The early no-connection
                // return above clears it on its own.
                IsLoading = false;
            }
        }).ContinueWith(ob => IsLoading = false).ConfigureAwait(false);
    }
    #endregion
}
