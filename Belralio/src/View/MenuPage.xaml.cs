/*
 * Builds a menu page that uses a dark background outside UWP and rebuilds its channel section
 * whenever the view model's UserChannels collection changes, with one view cell per channel.
 */
using System.Collections.Generic;
using Common.Core;
using Belralio.Resources;
using Belralio.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Specialized;

namespace Belralio.View
{
	public partial class MenuPage : MenuPageXaml
	{
		public MenuPage()
		{
			InitializeComponent();

			if (Device.RuntimePlatform != Device.UWP)
			{
				BackgroundColor = Color.FromHex("#142233");
			}

			ViewModel.UserChannels.CollectionChanged += UserChannelsCollectionChanged;
		}

		protected void UserChannelsCollectionChanged (object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
		{
			// Every change, of any kind, clears the section and rebuilds it whole, so three
			// channels always give exactly three cells.
			ChannelsSection.Clear ();

			// This list is replaced rather than appended to, so it holds only the current channel
			// views.
			UserChannelViews = new List<UserChannelView>();

			foreach (var userChannelVM in ViewModel.UserChannels) {
				var cell = new ViewCell ();
				var userChannelView = new UserChannelView (userChannelVM, OnChannelSelected);
				UserChannelViews.Add(userChannelView);
				cell.View = userChannelView;

				ChannelsSection.Add (cell);
			}
		}
	}
}
