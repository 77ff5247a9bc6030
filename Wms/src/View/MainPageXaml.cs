/*
 * Main tabbed page, typed by its base to a MainPageViewModel.
 */
namespace Wms.View
{
	using Common.Core.ViewModel;
	using Wms.ViewModel;

	public class MainPageXaml : BaseTabbedPage<MainPageViewModel>
	{
	}
}
