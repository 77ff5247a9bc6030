/*
 * Suggests bot commands for the last word of the typed text when it begins with a single slash.
 * The command list for the current channel and bot is fetched once and kept in _suggestions, then
 * filtered locally by code prefix on each later call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Core.Controls;
using Belralio.Model;
using Belralio.Repository;

namespace Belralio.ViewModel.ContextHelp
{
    public class CommandHelpViewModel : ContextHelpViewModelBase
    {
        #region Data fields

        private CommandInfoRequestResult _suggestions;

        private readonly string _botChannelCode;

        #endregion

        #region Properties

        /// <summary>
        /// Reads through _suggestions, so it depends on a fetch having stored a result first.
        /// </summary>
        public  List<CommandInfo> CommandInfos
        {
            get
            {
                return _suggestions.Commands;
            }
        }

        #endregion

        #region Constructor

        public CommandHelpViewModel(string botChannelCode)
        {
            IsSuggestionsVisible = false;
            _botChannelCode = botChannelCode;
        }

        #endregion

        public override string GetValue(object item)
        {
            var channel = item as CommandInfo;
            if (channel == null)
            {
                return string.Empty;
            }
            return channel.Code;
        }

        public override async Task<List<object>> GetSuggestionsInner(string messageText)
        {
            // Split with no arguments breaks on any whitespace, so "hi /st" gives "/st".
            string lastWord = messageText.Split().LastOrDefault();
            if (string.IsNullOrWhiteSpace(lastWord) || !lastWord.StartsWith("/") || lastWord.StartsWith("//"))
            {
                return null;
            }

            // When the fetch gives null or a null command list, _suggestions is null afterwards, so
            // the next call fetches again.
            if (_suggestions == null)
            {
                _suggestions = await ChatRepository.RetrieveCommands(Settings.CurrentChannelCode, _botChannelCode);
                // A result with an empty command list stays cached, so later calls filter it
                // locally, returning an empty list, and do not fetch again.
                if (_suggestions == null || _suggestions.Commands == null || !_suggestions.Commands.Any())
                {
                    if (_suggestions != null && _suggestions.Commands == null)
                    {
                        _suggestions = null;
                    }
                    return null;
                }
            }

            // Every slash is removed, so "/st" matches codes starting "st", ordered descending,
            // e.g. "stop" before "start".
            string commandCodePart = lastWord.Replace("/", string.Empty);
            return
                new List<object>(
                    _suggestions.Commands.Where(command => command.Code.StartsWith(commandCodePart))
                        .OrderByDescending(command => command.Code));
        }
    }
}
