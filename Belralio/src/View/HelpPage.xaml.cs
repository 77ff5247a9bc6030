/*
 * Sets the help page's title from resources and points its browser at the configured help link.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Belralio.Resources;

namespace Belralio.View
{
	public partial class HelpPage : ContentPage
	{
		#region Constructors
		public HelpPage()
		{
			InitializeComponent();

			Title = BelralioResources.Help;
			HelpBrowser.Link = Settings.Properties.HelpLink;
		}
		#endregion
	}
}
