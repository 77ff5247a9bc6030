/*
 * Suggests hashtags for the last word of the typed text, asking the hubs repository for matches
 * and ordering them by Count, highest first; GetValue turns a picked HashTag back into its Value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Core.Controls;
using Belralio.Model;
using Belralio.Repository;

namespace Belralio.ViewModel.ContextHelp
{
    public class HashtagHelpViewModel : ContextHelpViewModelBase
    {
        public bool CheckPoundSignStart
        {
            get; set;
        }
        public HashtagHelpViewModel()
        {
            CheckPoundSignStart = true;
        }

        public override string GetValue(object item)
        {
            var hashTag = item as HashTag;
            if (hashTag == null)
            {
                return string.Empty;
            }
            return hashTag.Value;
        }

        public override async Task<List<object>> GetSuggestionsInner(string messageText)
        {
	        // Only space, CR and LF separate words, so a tab stays inside a word.
	        string[] words = messageText.Split(' ', '\r', '\n');
	        if (words.Length == 0)
	        {
		        return null;
	        }

	        string lastWord = words[words.Length - 1];
	        // With the check on, "nice #sum" queries "#sum" with its pound sign, while "#",
	        // "##sum" and "sum" return null; with it off, any last word, even empty, is sent.
	        if (CheckPoundSignStart)
	        {
		        if (!lastWord.StartsWith("#") || lastWord.StartsWith("##") || lastWord.Length == 1)
		        {
			        return null;
		        }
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
