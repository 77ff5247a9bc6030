/*
 * Searches hubs by hashtag. The constructor wires a hashtag help view model into the search bar,
 * so a submitted search copies the bar's text into the page view model and loads results. While
 * suggestions show, the hub list is hidden. For one app id, a toolbar item saves the current
 * search as a hub list.
 */
using System;
using System.Collections.Generic;
using Common.Core;
using Common.Core.Model;
using Common.Core.Tools;
using Common.Core.Tools.RequestHandling;
using Belralio.Model;
using Belralio.Repository;
using Belralio.Resources;
using Belralio.ViewModel.ContextHelp;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Xamarin.Forms;

namespace Belralio.View
{
	
	public partial class SearchHubPage : SearchHubPageXaml
	{
		public SearchHubPage()
		{
			InitializeComponent();

			var searchViewModel = new HashtagHelpViewModel
			{
				SearchCommand = new Command(async () =>
				{
					HubSearchBar.ContextHelpEnabled = false;
					ViewModel.SearchString = HubSearchBar.ViewModel.SearchString;
					// Both loads are awaited in turn, so TryFoundChannel starts only after
					// LoadPrevious finishes.
					await ViewModel.LoadPrevious();
					await ViewModel.TryFoundChannel();
				})
			};
			searchViewModel.SuggestionsVisibleChanged += (sender, args) =>
			{
				HubList.IsVisible = !searchViewModel.IsSuggestionsVisible;
			};

			HubSearchBar.SuggestionSelected += (sender, selectedItem) =>
			{
				// The view model maps the chosen suggestion to a search string, which is searched
				// at once.
				HubSearchBar.Search(searchViewModel.GetValue(selectedItem));
			};

			HubSearchBar.Placeholder = BelralioResources.SearchHubs;
			HubSearchBar.ViewModel = searchViewModel;

			if (ApplicationBase.Current.AppId == "BELRALIO")
			{
				var addItem = new ToolbarItem
				{
					Text = BelralioResources.AddHubList,
					Icon = "plus.png",
					Order = ToolbarItemOrder.Primary,
					Priority = 1
				};
				addItem.Clicked += addHubList;
				ToolbarItems.Add(addItem);
			}
		}

		private async void addHubList(object sender, EventArgs e)
		{
			// The search string is both the list name and its only hashtag; the description is
			// empty.
			var result = await ListRepository.AddList(ViewModel.SearchString, string.Empty, Settings.CurrentChannelCode,
				new List<ListTag> {new ListTag {Hashtag = ViewModel.SearchString}});
			var handlingResult = RequestHandler.HandleRequestResult(new RequestHandlingParameters
			{
				RequestResult = result,
				DefaultErrorMessage = BelralioResources.CouldNotCreateList,
				DefaultSuccessMessage = BelralioResources.HubListCreated
			});
			if (!handlingResult.HasError)
			{
				// The "ListEdited" message is sent only when the request handler reports no error.
				MessagingCenter.Send(ApplicationBase.Current, "ListEdited");
			}
		}

		protected override Dictionary<string, string> GetTrackMetadata()
		{
			return new Dictionary<string, string>
			 {
				{"searchcontent", ViewModel.SearchString},
			};
		}

		public void Search(string searchString)
		{
			// Null or empty input returns early, so the search bar is left untouched.
			if (string.IsNullOrEmpty(searchString))
			{
				return;
			}

			HubSearchBar.Search(searchString);
		}
	}
}
