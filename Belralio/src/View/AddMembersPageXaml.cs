/*
 * A page typed to ChatViewModel that only derived classes can construct.
 */
using Belralio.ViewModel;
namespace Belralio.View
{
	public class AddMembersPageXaml : BelralioContentPageBase<ChatViewModel>
	{
	    protected AddMembersPageXaml()
	    {
	    }

		/// <summary>
		/// Hands the given view model to the base page.
		/// </summary>
		protected AddMembersPageXaml( ChatViewModel viewModel ) : base( viewModel )
		{
		}
	}	
}
