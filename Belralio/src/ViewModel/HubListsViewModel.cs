/*
 * Loads the current channel's lists page by page through the list repository and wraps each one in
 * a view model from the shared factory. The feed key is a count of lists held: a refresh starts at
 * 0, and paging asks for lists from Elements.Count on. Loading newer items always yields nothing,
 * and the server's order is kept unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Belralio.Factory;
using Belralio.Repository;
using Belralio.Resources;
using Xamarin.Forms;

namespace Belralio.ViewModel
{
    /// <summary>
    /// The user's lists in the server's order. The key is the number of lists already held, so a
    /// refresh reads from the start and paging goes on after the last one.
    /// </summary>
    public class HubListsViewModel : FeedViewModelBase<int, HubListViewModel>
    {
        public HubListsViewModel()
        {
            Title = BelralioResources.Lists;
        }

        protected override bool ClearBeforeRefresh => true;

        protected override async Task<IEnumerable<HubListViewModel>> LoadPrevious(int retrieved)
        {
            var result = await ListRepository.GetLists(Settings.CurrentChannelCode, retrieved);
            var lists = result?.Lists;
            // A null or empty page ends paging; a page with at least one list lets paging go on.
            HasMoreData = lists != null && lists.Any();
            if (lists == null)
                return new List<HubListViewModel>();

            var factory = DependencyService.Get<IHubListViewModelFactory>();
            return lists.Select(list =>
            {
                // The factory gives the view model for this list id, and SetModel then fills it
                // from the list just fetched.
                var viewModel = factory.GetViewModel(list.Id);
                viewModel.SetModel(list);
                return viewModel;
            }).ToList();
        }

        /// <summary>
        /// Newer lists are never fetched; the feed only grows by paging.
        /// </summary>
        protected override Task<IEnumerable<HubListViewModel>> LoadNext(int retrieved)
        {
            return Task.FromResult<IEnumerable<HubListViewModel>>(new List<HubListViewModel>());
        }

        protected override List<HubListViewModel> OrderElements(IEnumerable<HubListViewModel> elements)
        {
            return elements.ToList();
        }

        protected override int GetFirstKeyValue() => 0;

        /// <summary>
        /// The count is the offset: with 20 lists held, the key is 20.
        /// </summary>
        protected override int GetLastKeyValue() => Elements.Count;

        /// <summary>
        /// Unlike the first and last keys, which are counts, an element's key is its list id.
        /// </summary>
        protected override int GetKeyValue(HubListViewModel element) => element.Id;
    }
}
