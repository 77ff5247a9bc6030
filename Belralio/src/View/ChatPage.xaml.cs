/*
 * Chat page type typed to ChatViewModel; its protected constructors allow only subclasses to
 * create it.
 */
using Belralio.ViewModel;

namespace Belralio.View
{
    public class ChatPageXaml : BelralioContentPageBase<ChatViewModel>
    {
        protected ChatPageXaml() { }
        protected ChatPageXaml(ChatViewModel viewModel) : base(viewModel) { }
    }
}
