namespace Belralio.View
{
	using Belralio.ViewModel;

	/// <summary>Hub page xaml.</summary>
	public class HubPageXaml : BelralioContentPageBase<HubViewModel>
	{
		/// <summary>Initializes a new instance of the <see cref="HubPageXaml"/> class.</summary>
		public HubPageXaml()
		{
		}

		/// <summary>Initializes a new instance of the <see cref="HubPageXaml"/> class.</summary>
		/// <param name="viewModel">ViewModel.</param>
		public HubPageXaml(HubViewModel viewModel)
			: base(viewModel)
		{
		}
	}
}
