/*
 * Chat page on BelralioContentPageBase typed to ChatViewModel; both constructors are protected.
 */
using Xamarin.Forms;
using Belralio.ViewModel;

namespace Belralio.View {
	public class SignalRChatPageXaml: BelralioContentPageBase<ChatViewModel> {
		protected SignalRChatPageXaml() {
		}

		/// <summary>
		/// Passes the supplied view model straight to the base constructor.
		/// </summary>
		protected SignalRChatPageXaml(ChatViewModel viewModel):base(viewModel) {
		}
	}
}
