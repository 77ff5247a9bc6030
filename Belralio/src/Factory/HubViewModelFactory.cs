/*
 * Gives one HubViewModel per hub id and reuses cached ones; callers can also enumerate every
 * cached view model. A new view model goes into the cache before the rehub check scans it.
 */
using Belralio.Model;
using Belralio.ViewModel;
using Common.Core.Tools;
using System.Collections.Generic;
using Common.Core.Factory;

namespace Belralio.Factory
{
    internal class HubViewModelFactory : ViewModelFactoryBase<string, HubViewModel>, IHubViewModelFactory
    {
        public HubViewModel GetViewModel(IHub hub)
        {
            // A repeat id returns the stored view model and skips the rehub check.
            if (Cache.ContainsKey(hub.Id))
            {
                return Cache[hub.Id];
            }
            var viewModel = new HubViewModel();
            viewModel.SetHub(hub);

            Cache[hub.Id] = viewModel;
            // This runs after caching, so the scan also compares the new view model with itself.
            setIsHubbed(viewModel);
            return viewModel;
        }
        public IEnumerator<HubViewModel> GetEnumerator()
        {
            foreach (var keyvaluePair in Cache)
                yield return keyvaluePair.Value;
        }
        private void setIsHubbed(HubViewModel viewModel)
        {
            foreach (var hubkvp in Cache.Values)
            {
                // A match needs the current channel code on the cached hub and an equal, non-null
                // source hub id.
                if (Text.CompareEx(Settings.CurrentChannelCode, hubkvp.ChannelCode) && viewModel.SourceHubId != null && Text.CompareEx(viewModel.SourceHubId, hubkvp.SourceHubId))
                {
                    viewModel.IsRehubed = true;
                    return;
                }
            }
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public HashSet<string> RehubedIds { get; } = new HashSet<string>();
    }
}
