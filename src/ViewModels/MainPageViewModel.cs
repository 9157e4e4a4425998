/*
 * Declares two empty view models that add nothing to ViewModelBase.
 */
using galnotix.ViewModels.Base;

namespace galnotix.ViewModels
{

    public class MainPageViewModel : ViewModelBase { }
    public class ReportPageViewModel : ViewModelBase { }
}
