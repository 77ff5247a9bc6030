/*
 * Provides a context help that accepts the same text as the channel help but never offers
 * suggestions: GetSuggestionsInner always completes with an empty list, not null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Core.Controls;
using Belralio.Model;

namespace Belralio.ViewModel.ContextHelp
{
    public class EmptyHelpViewModel : ContextHelpViewModelBase
    {
        public bool CheckFirstTag
        {
            get; set;
        }
        public EmptyHelpViewModel()
        {
            CheckFirstTag = true;
        }

        /// <summary>
        /// Maps a ChannelTag to its Code; anything else gives an empty string.
        /// </summary>
        public override string GetValue(object item)
        {
            var channelTag = item as ChannelTag;
            if (channelTag == null)
            {
                return string.Empty;
            }
            return channelTag.Code;
        }

        /// <summary>
        /// Null or whitespace and single-character text fail; with CheckFirstTag on, text starting
        /// "@@" fails as well.
        /// </summary>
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

        public override Task<List<object>> GetSuggestionsInner(string messageText)
        {
            return Task.FromResult(new List<object>());
        }
    }
}
