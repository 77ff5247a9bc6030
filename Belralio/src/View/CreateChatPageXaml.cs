/*
 * Binds the chat-creation page to ChatViewModel through the app's base page, so it inherits its
 * page tracking.
 */
using Xamarin.Forms;
using Common.Core.ViewModel;
using Belralio.ViewModel;
using Belralio.Resources;
using Belralio.Repository;
using Belralio.Model;
using Acr.UserDialogs;
using Common.Core.Helpers;
using Plugin.Permissions.Abstractions;
using Plugin.Share;

namespace Belralio.View
{
    public class CreateChatPageXaml : BelralioContentPageBase<ChatViewModel>
    {
        /// <summary>
        /// Both constructors are protected, so only subclasses can create this page.
        /// </summary>
        protected CreateChatPageXaml()
        {
        }

        protected CreateChatPageXaml(ChatViewModel viewModel) : base(viewModel)
        {
        }
    }
}
