using Common.Core.ViewModel;
using Belralio.NorreRix;
using Belralio.Models;
using Belralio.ViewModel;
using Belralio.ViewModels;
using SignalR.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Belralio.Controls;
using Common.Core;
using Common.Core.Api;
using FrazzApps.XamarinAnaltyicsConnector;
using Belralio.Services;

namespace Belralio.View
{
	/// <summary>
	/// Closes the generic base over SearchHubsViewModel; the constructor adds no setup of its own.
	/// </summary>
	public class SearchHubPageXaml : BelralioContentPageBase<SearchHubsViewModel>
	{
		public SearchHubPageXaml()
		{
			
		}
	}
}
