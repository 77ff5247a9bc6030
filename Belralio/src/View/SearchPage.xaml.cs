/*
 * Builds a tabbed search page with two children: first a channel search page, then a hub search
 * page.
 */
using Common.Core.ViewModel;
using Belralio.Resources;
using Belralio.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SearchPageXaml = Belralio.View.SearchPageXaml;

namespace Belralio.View
{
    public partial class SearchPage : SearchPageXaml
    {
        public SearchPage()
        {
            this.InitializeComponent();

            // The channel search page comes from DependencyService rather than being created here.
            this.Children.Add(DependencyService.Get<SearchChannelsPage>());
            // The hub tab gets the "hubs.png" icon on iOS and no icon elsewhere.
            this.Children.Add(
                new SearchHubPage
                {
                    Icon = (FileImageSource)(Device.RuntimePlatform == Device.iOS
                               ? "hubs.png"
                               : null)
                });
        }
    }
}
