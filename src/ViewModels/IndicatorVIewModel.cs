/*
 * Adds no members or behavior beyond what ViewModelBase provides.
 */
using galnotix.ViewModels.Base;

namespace galnotix.ViewModels;

public class IndicatorVIewModel : ViewModelBase
{
    public IndicatorVIewModel()
    {

    }
}
