/*
 * Suggests channel tags for the whole typed text: SearchCondition decides whether to look up,
 * GetSuggestionsInner queries the channels repository and orders the results, and GetValue maps a
 * chosen ChannelTag back to its Code.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Core.Controls;
using Belralio.Model;
using Belralio.Repository;

namespace Belralio.ViewModel.ContextHelp
{
    public class ChannelHelpViewModel : ContextHelpViewModelBase
    {
        public bool CheckFirstTag
        {
            get; set;
        }

        public ChannelHelpViewModel()
        {
            CheckFirstTag = true;
        }

        public override string GetValue(object item)
        {
            var channelTag = item as ChannelTag;
            if (channelTag == null)
            {
                return string.Empty;
            }
            return channelTag.Code;
        }

        public override bool SearchCondition(string messageText)
        {
	        if (string.IsNullOrWhiteSpace(messageText))
	        {
		        return false;
	        }

	        if (CheckFirstTag)
	        {
		        if (messageText.StartsWith("@@"))
		        {
			        return false;
		        }

		        return messageText.Length != 1;
	        }

	        return messageText.Length != 1;
        }

        public override async Task<List<object>> GetSuggestionsInner(string messageText)
        {
            if (!SearchCondition(messageText))
            {
                return null;
            }

            // The full text, not its last word, is sent as the query.
            var channelsResult = await ChannelsRepository.GetChannelTags(messageText);
            if (channelsResult == null || channelsResult.Tags == null || !channelsResult.Tags.Any())
            {
                return null;
            }

            return new List<object>(channelsResult.Tags.OrderByDescending(tag => tag.Following));
        }
    }
}
