/*
 * Empty base class that binds the hub lists page to HubListsViewModel.
 */
using Common.Core.ViewModel;
using Belralio.ViewModel;

namespace Belralio.View
{
    public class HubListsPageXaml : BelralioContentPageBase<HubListsViewModel>
    {
    }
}
