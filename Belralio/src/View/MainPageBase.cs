/*
 * Tabbed main page base that opens hashtag searches and channel pages by pushing them onto its
 * navigation stack. Each method first checks the page on top of the stack and returns without
 * pushing when that page already shows the same hashtag or channel, so repeated requests do not
 * stack duplicate pages. The pushes themselves are dispatched to the main thread.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.Core.ServiceProvider;
using Common.Core.Tools;
using Common.Core.ViewModel;
using Belralio.Factory;
using Belralio.Model;
using Xamarin.Forms;

namespace Belralio.View
{
    public class MainPageBase : BaseTabbedPageDI<Belralio.ViewModel.MainPageViewModel> 
    {

        public MainPageBase()
        {
            NavigationPage.SetBackButtonTitle(this, Belralio.Resources.BelralioResources.Back);
        }

        public virtual async Task OpenHashtag(string hashtagCode)
        {
            // Only a non-empty code is trimmed; a null code formats to an empty string, so the
            // search below becomes just "#".
            if (!String.IsNullOrEmpty(hashtagCode))
                hashtagCode = hashtagCode.Trim();

            
            // LastOrDefault gives the top page, and the cast yields null when that page is not a
            // SearchHubPage, so the null-conditional check skips the comparison.
            var currentPage = (Navigation.NavigationStack.LastOrDefault() as SearchHubPage);
            if ( currentPage?.ViewModel != null && Text.CompareEx(currentPage.ViewModel.SearchString, string.Format("#{0}", hashtagCode)))
            {
                return;
            }

            // The query is set before the push, so for code "news" the page opens already
            // searching "#news".
            var page = new SearchHubPage();
            page.Search(string.Format("#{0}", hashtagCode));
            // The push is not awaited, so the returned task completes before the page is actually
            // shown.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushAsync(page);
            });
        }

		public virtual async Task OpenChannel(string channelCode)
		{
			var currentPage = (Navigation.NavigationStack.LastOrDefault() as Common.Core.ViewModel.BaseContentPage<Belralio.ViewModel.ChannelViewModel>);
			if (currentPage?.ViewModel != null && Text.CompareEx(currentPage.ViewModel.Code, channelCode))
			{
				return;
			}

			// An empty Name is taken to mean the details are not loaded yet, and they are awaited
			// before the page is built.
			var channel = DependencyService.Get<IChannelViewModelFactory>().GetViewModel(channelCode);
			if ( string.IsNullOrEmpty(channel.Name))
				await channel.LoadDetails();

			var channels = Settings.Properties.AvailableChannels;
			// The page is pushed only when no available channel has the upper-cased code; a null
			// list also counts as no match.
			if (channels?.Find(userChannel => userChannel.Code == channelCode.ToUpper()) == null)
			{
                Device.BeginInvokeOnMainThread(async () =>
				{
					await Navigation.PushAsync(new ChannelPage(channel));
				});
			}
		}
    }
}
