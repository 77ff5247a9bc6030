/*
 * Ties the content page base to ChatViewModel, passing both constructors straight through to the
 * base.
 */
using Belralio.ViewModel;

namespace Belralio.View
{
    public class ChatSettingsPageXaml : BelralioContentPageBase<ChatViewModel>
    {
        #region Costruttori

        /// <summary>
        /// Because both constructors are protected, only derived pages can create instances.
        /// </summary>
        protected ChatSettingsPageXaml () : base () {}
        protected ChatSettingsPageXaml (ChatViewModel viewModel) : base (viewModel) {}

        #endregion
    }
}
