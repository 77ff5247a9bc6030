/*
 * Holds the state of the post editor and publishes what it writes. With no source hub it posts a
 * new hub to the current channel. With a source hub it shares that hub when the text is blank and
 * quotes it otherwise. After a successful repost it marks the related hub view models held by the
 * hub factory as rehubbed. It always ends by sending the HubAdded message.
 */
using System.Threading.Tasks;
using Common.Core;
using Common.Core.Tools;
using Belralio.Factory;
using Belralio.Repository;
using Belralio.Resources;
using Xamarin.Forms;

namespace Belralio.ViewModel
{
    public class AddHubViewModel : HubViewModel
    {
        private string _placeHolder;

        public string PlaceHolder
        {
            get { return _placeHolder; }
            set { SetPropertyChanged(ref _placeHolder, value); }
        }

        private bool _forRepost;

        public bool ForRepost
        {
            get { return _forRepost; }
            set
            {
                SetPropertyChanged(ref _forRepost, value);
            }
        }

        private bool _isAddingNewHub;

        public bool IsAddingNewHub
        {
            get { return _isAddingNewHub; }
            set
            {
                SetPropertyChanged(ref _isAddingNewHub, value);
            }
        }

        public AddHubViewModel()
        {
            Title = BelralioResources.NewPost;
        }

        public AddHubViewModel(string sourceHubId) : base(sourceHubId)
        {
            // The base constructor also receives the id; the property is set here as well.
            SourceHubId = sourceHubId;
        }

        public async Task Publish(string messageText)
        {
            // In a new post, line breaks are sent as "<br>" markup; quoted text is sent unchanged.
            if (string.IsNullOrEmpty(SourceHubId))
                await HubsRepository.AddHub(Settings.CurrentChannelCode, messageText.Replace("\n", "<br>"));
            else
            {
                var hubFactory = DependencyService.Get<IHubViewModelFactory>();
                // Fetched before the repost so it can be used to tell whether the source hub is
                // itself a repost.
                var sourceHubViewModel = hubFactory.GetViewModel(SourceHubId);
                var result = string.IsNullOrWhiteSpace(messageText)
                                 ? await HubsRepository.ShareHub(SourceHubId)
                                 : await HubsRepository.QuoteHub(Settings.CurrentChannelCode, messageText, SourceHubId);

                if (result != null && result.Success)
                {
                    // Only hubs whose channel code and the current channel code give false from
                    // Text.CompareEx are checked; the HubAdded message is sent whether or not the
                    // repost succeeded.
                    foreach (var h in hubFactory)
                        if (!Text.CompareEx(Settings.CurrentChannelCode, h.ChannelCode))
                            if (sourceHubViewModel.SourceHub != null)
                            {
                                if (string.Equals(h.SourceHubId, sourceHubViewModel.SourceHubId) ||
                                    string.Equals(h.HubId, sourceHubViewModel.SourceHubId))
                                    h.IsRehubed = true;
                            }
                            else if (string.Equals(h.SourceHubId, SourceHubId) || string.Equals(h.HubId, SourceHubId))
                                h.IsRehubed = true;
                }
            }

            MessagingCenter.Send(ApplicationBase.Current, ApplicationBase.HubAdded);
        }
    }
}
