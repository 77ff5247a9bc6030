/*
 * Keeps one chat page per chat id in a lazily created singleton, handing back a new page whose
 * view model is the one from any page already cached for that chat.
 */
using System.Collections.Generic;
using Belralio.View;
using Belralio.ViewModel;
using Xamarin.Forms;

namespace Belralio.Tools
{
    internal class ChatPageCache
    {
        private static Dictionary<string, Page> _cache;

        private ChatPageCache()
        {
            _cache = new Dictionary<string, Page>();
        }

        private static ChatPageCache _instance;
        public static ChatPageCache Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ChatPageCache();
                }
                return _instance;
            }
        }

        public Page this[ChatViewModel viewModel]
        {
            get
            {
                Page page;
                // A cached page contributes only its binding context; the page itself is replaced
                // by the new one stored below.
                if (_cache.TryGetValue(viewModel.ChatId, out page))
                {
                    viewModel = (ChatViewModel)page.BindingContext;
                }
                page = new SignalRChatPage(viewModel);
                _cache[viewModel.ChatId] = page;
                return page;
            }
        }
    }
}
