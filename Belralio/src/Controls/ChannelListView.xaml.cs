/*
 * Pages in more channels when the last list item scrolls into view, and opens a channel when it is
 * tapped. Loading runs only if the binding context is a ChannelListViewModel that reports more
 * data and is not busy. Requests are spaced at least three seconds apart by a timestamp kept on
 * the control.
 */
using System;
using Belralio.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.Controls
{
    public partial class ChannelListView: ListView
    {
        /// <summary>
        /// Starts at construction time, so no load can fire in the first three seconds.
        /// </summary>
        private DateTime _lastDateTimeOnLoading = DateTime.Now;

        public ChannelListView():base(ListViewCachingStrategy.RetainElement)
        {
            InitializeComponent();
        }


        private void onChannelOnScreenAppearing(object sender, ItemVisibilityEventArgs itemVisibilityEventArgs)
        {
            var viewModel = (BindingContext as ChannelListViewModel);
            if (viewModel == null)
            {
                return;
            }

            var channelsList = ItemsSource as System.Collections.IList;
            if (channelsList == null)
            {
                return;
            }

            // Compares the appearing item by reference against the final element of ItemsSource.
            if ((DateTime.Now - _lastDateTimeOnLoading).TotalSeconds > 3 && viewModel.HasMoreData && itemVisibilityEventArgs.Item == channelsList[channelsList.Count - 1])
            {
                if (viewModel.IsBusy)
                    return;

                _lastDateTimeOnLoading = DateTime.Now;
                viewModel.LoadPreviousElementsCommand.Execute(null);
                // On iOS, scrolls back to the triggering item without animation after requesting
                // more.
                if (Device.RuntimePlatform == Device.iOS)
                {
	                ScrollTo(itemVisibilityEventArgs.Item, ScrollToPosition.End, false);
				}
			}
		}

        /// <summary>
        /// Clearing SelectedItem raises this handler again with a null item, which the
        /// null-conditional call ignores.
        /// </summary>
        private void onItemSelected(object sender, SelectedItemChangedEventArgs arguments)
        {
            // забываем текущий выделенный элемент, чтобы можно было снова выбрать
            SelectedItem = null;

            (arguments.SelectedItem as ChannelViewModel)?.OpenChannelCommand.Execute(null);
		}
	}
}
