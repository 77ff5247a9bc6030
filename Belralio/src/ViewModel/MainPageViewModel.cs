using Common.Core.ViewModel;

namespace Belralio.ViewModel
{
    /// <summary>
    /// The main tabs; the title follows the selected tab.
    /// </summary>
    public class MainPageViewModel : BaseViewModel
    {
    }
}
