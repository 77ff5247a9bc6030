using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Core;
using Common.Core.ViewModel;
using Belralio.Resources;
using Belralio.ViewModel;
using Xamarin.Forms;

namespace Belralio.View
{
	public partial class HubFeedPage : HubFeedPageXaml
	{
		// This is used to show new channels after user subscribes to a new channel. If we refresh the feed, then
		// subscription won't be synced and new channels from this channel won't appear
		bool _pendingToReRead = false;

		protected override List<TipInfo> Tips {
			get {
				// A new list is built on every read, so callers never share or change one
				// instance.
				return new List<TipInfo>()
				{
					new TipInfo {
						Title = BelralioResources.FeedCaps,
						Description = BelralioResources.DescriptionFeed
					},
					new TipInfo {
						Title = BelralioResources.SearchChannelsCaps,
						Description = BelralioResources.DescriptionSearchChannel
					},
					new TipInfo {
						Title = BelralioResources.SearchHubsCaps,
						Description = BelralioResources.DescriptionSearchHub
					},
				};
			}
		}

		public HubFeedPage ()
		{
			InitializeComponent ();

			ToolbarItems.Add (new ToolbarItem ("Search", "search.png", pushSearchPageAsync, ToolbarItemOrder.Primary, 2) {
				Text = BelralioResources.Search,
			});
				
			OpenChannelSearchButton.Clicked += (sender, args) => {
				pushSearchPageAsync ();
			}; 
			// handle subscriptions changed event, so that we can refresh feed
			MessagingCenter.Subscribe<ChannelViewModel> (
				this, "SubscriptionsChanged", (channelViewModel) => {
					// this indicates that we need to read feed again
					_pendingToReRead = true;
					// Only Android re-runs OnAppearing here; other platforms pick up the pending
					// re-read on the next real appearance.
					if (Device.RuntimePlatform == Device.Android) {
						// this will call OnAppearing, which will refresh feed
						OnAppearing ();
					}
				});
		}

		protected override async void OnAppearing ()
		{
			base.OnAppearing ();
			if (_pendingToReRead) {
				// we need to read again, only if RefreshFeed is completed, which should be true
				await ViewModel.ReReadFeed ();
				// The flag is cleared only after ReReadFeed finishes; if it throws, the flag stays
				// set and the next appearance tries again.
				_pendingToReRead = false;
			}
		}

		// Mainly for testing
		protected StackLayout Main => MainStack;

		protected override async void OnLoaded ()
		{
			base.OnLoaded ();
			// allow to show animation
			await Task.Delay (TimeSpan.FromSeconds (0.5));
			await ViewModel.RefreshElements ();
		}

		void pushSearchPageAsync ()
		{
			// Navigation is marshalled to the main thread because the toolbar, the button and
			// message callbacks may not run on it.
			Device.BeginInvokeOnMainThread (async () => {
				await Navigation.PushAsync (new SearchPage ());
			});
		}

		/// <summary>
		/// Unsubscribing in the finalizer means the handler can still fire until the page is
		/// collected.
		/// </summary>
		~HubFeedPage ()
		{
			MessagingCenter.Unsubscribe<ChannelViewModel> (
				this, "SubscriptionsChanged"
			);
		}
	}
}
