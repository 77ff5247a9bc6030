/*
 * Shows hub items with a per-item template, opens a HubPage when an item is selected, and asks the
 * bound timeline view model for older items when the last item scrolls into view. Template choice
 * goes through onSelectTemplate, which reads each item's HubType. Loading older items is throttled
 * by _lastDateTimeOnLoading, which is set when the view is built and again on each load request.
 */
using System;
using Belralio.View;
using Belralio.ViewModel;
using System.Collections;
using Xamarin.Forms;

namespace Belralio.Controls
{
    public partial class HubListView : ListView
    {
        /// <summary>
        /// Because it starts at construction time, no paging request can fire in the first three
        /// seconds after the view is created.
        /// </summary>
        private DateTime _lastDateTimeOnLoading;

        public HubListView() : base(ListViewCachingStrategy.RetainElement) 
        {
            _lastDateTimeOnLoading = DateTime.Now;

            InitializeComponent();

            ItemTemplate = new DataTemplateSelector
            {
                Selector = onSelectTemplate
            }.Template;
        }

        private DataTemplate onSelectTemplate(object item)
        {
            HubViewModel model = item as HubViewModel;

            // Items that are not HubViewModel, and hub types other than "S" and "Q", all fall back
            // to HubTemplate.
            if (model == null)
            {
                return (DataTemplate)Resources["HubTemplate"];
            }

            switch (model.HubType)
            {
                case "S":
                    return (DataTemplate)Resources["RehubTemplate"];
                case "Q":
                    return (DataTemplate)Resources["QuoteTemplate"];
                default:
                    return (DataTemplate)Resources["HubTemplate"];
            }
        }


        private void hubListOnItemSelected(object sender, SelectedItemChangedEventArgs arguments)
        {
            HubViewModel hubViewModel = arguments.SelectedItem as HubViewModel;

            if (hubViewModel == null)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushAsync(new HubPage(hubViewModel));
            });

            // Clearing the selection lets the same item be selected again; the resulting null
            // selection is dropped by the check above.
            SelectedItem = null;
        }

        private void onHubOnScreenAppearing(object sender, ItemVisibilityEventArgs itemVisibilityEventArgs)
        {

            TimelineViewModelBase<HubViewModel> timelineViewModelBase = BindingContext as TimelineViewModelBase<HubViewModel>;

            if (timelineViewModelBase == null)
            {
                return;
            }

            IList hubsList = ItemsSource as IList;

            if (hubsList == null)
            {
                return;
            }

            if ((DateTime.Now - _lastDateTimeOnLoading).TotalSeconds > 3)
            {
                if (timelineViewModelBase.HasMoreData)
                {
                    // Only the final item triggers paging: with 20 items, that is the appearance
                    // of hubsList[19].
                    if (itemVisibilityEventArgs.Item == hubsList[hubsList.Count - 1])
                    {
                        // Checked before the timestamp is updated, so a busy model does not
                        // restart the three-second wait.
                        if (timelineViewModelBase.IsBusy)
                        {
                            return;
                        }
                        _lastDateTimeOnLoading = DateTime.Now;
                        BatchBegin();
                        timelineViewModelBase.LoadPreviousElementsCommand.Execute(null);
                        BatchCommit();
                        // On iOS the view scrolls back to the item that triggered loading, without
                        // animation.
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            ScrollTo(itemVisibilityEventArgs.Item, ScrollToPosition.End, false);
                        }
                    }
                }
            }
        }
    }
}
