/*
 * Feeds the current channel's hubs by time and turns repository hubs into view models through the
 * factory registered with DependencyService. It also listens for a hub-deleted message. On that
 * message the hub is marked not rehubed and, when it belongs to the current channel, removed from
 * the list on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Belralio.Model;
using Belralio.Repository;
using Belralio.Resources;
using Xamarin.Forms;
using Belralio.Factory;
using Common.Core;

namespace Belralio.ViewModel
{
    public class HubFeedViewModel : TimelineViewModelBase<HubViewModel>
    {
        public HubFeedViewModel()
        {
            Title = BelralioResources.Feed;
            // Remove relies on HubViewModel.Equals comparing HubId, so an instance that differs
            // from the listed one but has the same id is still removed. Channel codes are compared
            // case-insensitively through ToUpper.
            MessagingCenter.Subscribe<ApplicationBase,HubViewModel>(ApplicationBase.Current, "HubDeleted",
                (@base,hub) => {
                hub.IsRehubed = false;
                if (hub.ChannelCode.ToUpper() == Settings.CurrentChannelCode.ToUpper())
                {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Elements.Remove(hub);
                        });
                    }
                }, null);
        }

        protected override async Task<IEnumerable<HubViewModel>> LoadPrevious(DateTime dateTime)
        {
            var result = await HubsRepository.GetPreviousHubs(Settings.CurrentChannelCode, dateTime);
            if (result.Hubs != null)
                HasMoreData = result.PageSize == 0 || result.PageSize == result.Hubs.Count;
            return GetHubViewModels(result.Hubs);
        }

        protected override async Task<IEnumerable<HubViewModel>> LoadNext(DateTime dateTime)
        {
            var result = await HubsRepository.GetNextHubs(Settings.CurrentChannelCode, dateTime);
            return GetHubViewModels(result.Hubs);
        }

        /// <summary>
        /// A null hub list yields an empty list. Otherwise each hub is mapped by the factory's
        /// GetViewModel into a new list.
        /// </summary>
        protected IEnumerable<HubViewModel> GetHubViewModels(IEnumerable<Hub> hubs)
        {
            if (hubs == null)
                return new List<HubViewModel>();
            var result = new List<HubViewModel>();
            var hubViewModelFactory = DependencyService.Get<IHubViewModelFactory>();
            result.AddRange(hubs.Select(hubViewModelFactory.GetViewModel));
            return result;
        }

        ~HubFeedViewModel()
        {
            MessagingCenter.Unsubscribe<ApplicationBase,string>(ApplicationBase.Current, "HubDeleted");
        }
    }
}
