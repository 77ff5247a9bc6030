/*
 * Suggests either hashtags or channel tags for the whole text of a hub editor field, choosing by
 * whether the text begins with a pound sign. GetValue returns a Code only for ChannelTag items and
 * an empty string for anything else, hashtags included.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Core.Controls;
using Belralio.Model;
using Belralio.Repository;

namespace Belralio.ViewModel.ContextHelp
{
    public class HubEditorHelpViewModel : ContextHelpViewModelBase
    {
        public override string GetValue(object item)
        {
            var channelTag = item as ChannelTag;
            if (channelTag == null)
            {
                return string.Empty;
            }
            return channelTag.Code;
        }

        public override async Task<List<object>> GetSuggestionsInner(string messageText)
        {
            if (string.IsNullOrWhiteSpace(messageText))
            {
                return null;
            }

            // The whole text goes to the hashtag lookup: "#sum" is queried, "##sum" returns null,
            // and unlike the hashtag help a lone "#" is still sent.
            if (messageText.StartsWith("#"))
            {
                return await getHashTagSuggestions(messageText);
			}

            // Text without a leading pound sign, such as "@ann" or "ann", is sent as is for
            // channel tags ordered by Following, highest first.
            var channelsResult = await ChannelsRepository.GetChannelTags(messageText);
            if (channelsResult == null || channelsResult.Tags == null || !channelsResult.Tags.Any())
            {
                return null;
            }

            return new List<object>(channelsResult.Tags.OrderByDescending(tag => tag.Following));
        }

        private async Task<List<object>> getHashTagSuggestions(string lastWord)
        {
            if (!lastWord.StartsWith("#") || lastWord.StartsWith("##"))
            {
                return null;
            }

            var hashTags = await HubsRepository.GetHashTags(lastWord);
            if (hashTags == null || hashTags.HashTags == null || !hashTags.HashTags.Any())
            {
                return null;
            }

			return new List<object>(hashTags.HashTags.OrderByDescending(hashTag => hashTag.Count));
		}
	}
}
