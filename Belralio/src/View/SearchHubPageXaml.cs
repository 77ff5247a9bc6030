/*
 * Ties the search hubs page to SearchHubsViewModel through BelralioContentPageBase; its
 * constructor adds nothing.
 */
using Common.Core.ViewModel;
using Belralio.ViewModel;
using Belralio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Belralio.Controls;
using Common.Core;

namespace Belralio.View
{
	public class SearchHubPageXaml : BelralioContentPageBase<SearchHubsViewModel>
	{
		public SearchHubPageXaml()
		{
			
		}
	}
}
