/*
 * Sets up a navigation page from XAML and supplies MainPage, wrapped by
 * WithinNavigationPage(true), as its detail page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Common.Core.ViewModel;

namespace Belralio.View
{
	public partial class BelralioNavigationPage : NavigationPageBase
	{	
		public BelralioNavigationPage()
		{
			InitializeComponent();
			InitNavigationPage();
		}

		public override void SetDetailPage ()
		{
			Detail = new MainPage ().WithinNavigationPage (true);
		}
	}
}
