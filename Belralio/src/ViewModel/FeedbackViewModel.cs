using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Belralio.Model;
using Belralio.Repository;
using Belralio.Resources;
using Common.Core.Model;
using Common.Core.ViewModel;
using Plugin.DeviceInfo;

namespace Belralio.ViewModel
{
    /// <summary>
    /// Sends a feedback message of one of the server's appeal types.
    /// </summary>
    public class FeedbackViewModel : BaseViewModel
    {
        private List<Appeal> _appeals = new List<Appeal>();

        public FeedbackViewModel()
        {
            Title = BelralioResources.Feedback;
        }

        /// <summary>
        /// The names of the appeal types, in the order Send takes their index.
        /// </summary>
        public async Task<IEnumerable<string>> LoadAppeals()
        {
            _appeals = await FeedbackRepository.RetreiveAppeals() ?? new List<Appeal>();
            return _appeals.Select(appeal => appeal.Name).ToList();
        }

        /// <summary>
        /// The type index is a position in the list LoadAppeals gave; it is sent as that appeal's id.
        /// </summary>
        public Task<RequestResult> Send(int typeIndex, string text)
        {
            var appealType = typeIndex >= 0 && typeIndex < _appeals.Count ? _appeals[typeIndex].Id : 0;
            return FeedbackRepository.Send(appealType, text,
                CrossDeviceInfo.Current.Platform.ToString(),
                CrossDeviceInfo.Current.Version,
                CrossDeviceInfo.Current.Model);
        }
    }
}
