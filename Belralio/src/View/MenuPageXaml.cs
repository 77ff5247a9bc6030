using Common.Core;
using Belralio.Resources;
using Belralio.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.View
{
	/// <summary>
	/// Gives MenuPage, the XAML root, its localized title from BelralioResources.
	/// </summary>
	public class MenuPageXaml : MenuPageBase
	{
		public MenuPageXaml()
		{
			Title = BelralioResources.Menu;
		}
	}
}
