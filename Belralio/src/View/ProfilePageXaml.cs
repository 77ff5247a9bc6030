using Belralio.ViewModel;
using Xamarin.Forms;

namespace Belralio.View {
	/// <summary>
	/// Binds the shared Belralio page base to ProfileViewModel; the body stays empty.
	/// </summary>
	public class ProfilePageXaml : BelralioContentPageBase<ProfileViewModel> {
		public ProfilePageXaml() : base() { }
		/// <summary>
		/// Uses the given view model instead of the base's parameterless construction.
		/// </summary>
		public ProfilePageXaml(ProfileViewModel viewModel) : base(viewModel) { }
	}
}
