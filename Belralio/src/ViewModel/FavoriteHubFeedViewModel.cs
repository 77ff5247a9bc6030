/*
 * Pages the current channel's favorite hubs by the time each hub was favorited, not by posting
 * time. Both loaders ignore the key passed in and take the boundary from the loaded elements
 * instead: the oldest favorite time for older pages and the newest for newer ones, or the current
 * time when nothing is loaded yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Belralio.Model;
using Belralio.Repository;
using Belralio.Resources;
using Xamarin.Forms;

namespace Belralio.ViewModel
{
    public class FavoriteHubFeedViewModel : HubFeedViewModel
    {
        public FavoriteHubFeedViewModel()
        {
            Title = BelralioResources.Favorites;
        }


        protected override async Task<IEnumerable<HubViewModel>> LoadPrevious(DateTime value)
        {
            var result = await HubsRepository.GetFavoritePreviousHubs(Settings.CurrentChannelCode,
                Elements.Count == 0 ? DateTime.Now : Elements.Min(hub => hub.FavoriteTimeStamp));
            // A full page (hub count equal to page size) or a page size of 0 leaves paging open.
            // For example, a page size of 20 with 12 hubs returned stops further older loads.
            if (result.Hubs != null)
                HasMoreData = result.PageSize == 0 || result.PageSize == result.Hubs.Count;
            return GetHubViewModels(result.Hubs);
        }

        protected override async Task<IEnumerable<HubViewModel>> LoadNext(DateTime value)
        {
            var result = await HubsRepository.GetFavoriteNextHubs(Settings.CurrentChannelCode,
                Elements.Count == 0 ? DateTime.Now : Elements.Max(hub => hub.FavoriteTimeStamp));
            return GetHubViewModels(result.Hubs);
        }

        protected override DateTime GetKeyValue(HubViewModel element)
        {
            return element.FavoriteTimeStamp;
        }
    }
}
