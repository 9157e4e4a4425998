/*
 * Adds report state to ViewModelBase: the token, the branch list and the selection as plain
 * properties, so replacing them raises no notification. CanUserInteract starts true and notifies
 * through Set.
 */
using System.Collections.ObjectModel;
using galnotix.ApiClient.ApiModels.Reports;

namespace galnotix.ViewModels.Base;

public class ReportPageViewModelBase : ViewModelBase
{
    public string WebApiToken { get; set; }

    public ObservableCollection<BranchesReportResponse.Item> Branches { get; set; }

    public ObservableCollection<BranchesReportResponse.Item> SelectedBranches { get; set; }

    private bool _CanUserInteract = true;
    public bool CanUserInteract
    {
        get => _CanUserInteract;
        set => Set(ref _CanUserInteract, value);
    }
}
