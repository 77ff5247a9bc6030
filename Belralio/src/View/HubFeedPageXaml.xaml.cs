/*
 * Defines an empty intermediate page class that binds the content page base to HubFeedViewModel,
 * which HubFeedPage then extends.
 */
using Belralio.Controls;
using Xamarin.Forms;
using Common.Core.ViewModel;
using Belralio.ViewModel;
using Common.Core;
using Common.Core.Model;
using Device = Xamarin.Forms.Device;
using BelralioResources = Belralio.Resources.BelralioResources;
using Common.Core.Controls;

namespace Belralio.View
{
	public class HubFeedPageXaml : BelralioContentPageBase<HubFeedViewModel>
	{
		public HubFeedPageXaml ()
		{
		}
	}
}
