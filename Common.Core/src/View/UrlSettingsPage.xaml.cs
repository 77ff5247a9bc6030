/*
 * Sets up a page listing service URLs: toolbar items either broadcast a "UrlEdit" message or run
 * the view model's secure-connection command, and tapping a row runs that row's edit command. Both
 * constructors share initialize, and coloring is refreshed each time the page appears.
 */
using Xamarin.Auth;
using Xamarin.Forms;

namespace Common.Core.View
{
	public partial class UrlSettingsPage : UrlSettingsPageXaml
	{
        public UrlSettingsPage ()
		{
            initialize();
        }

        public UrlSettingsPage(Common.Core.ViewModel.UrlSettingsViewModel viewModel)
            : base(viewModel)
        {
            initialize();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ViewModel.AdjustColoring();
        }

        void initialize()
        {
			InitializeComponent ();

			var addBtn = new ToolbarItem
            {
                Order = ToolbarItemOrder.Secondary,
                Text = Common.Core.Properties.Resources.AddConnection,
                Icon = "plus.png",
                AutomationId = "AddUrlBtn"
            };

			// The message carries no payload; whatever subscribes to "UrlEdit" on the application
			// decides what to open.
			addBtn.Clicked += (sender, args) => MessagingCenter.Send(ApplicationBase.Current, "UrlEdit");

            if (ApplicationBase.Current.ShowAddSecureConnection)
            {
                var addSecureBtn = new ToolbarItem
                {
                    Order = ToolbarItemOrder.Secondary,
                    Text = Common.Core.Properties.Resources.AddSecureConnection,
                    Icon = "add_security.png",
                    AutomationId = "AddSecurityUrlBtn"
                };

                addSecureBtn.Command = ViewModel.AddSecureConnection;

                // Added before addBtn, so it is listed first among the secondary items.
                ToolbarItems.Add(addSecureBtn);
            }

            ToolbarItems.Add(addBtn);

            UrlsListView.ItemSelected += (sender, args) =>
            {
                var url = UrlsListView.SelectedItem as Common.Core.ViewModel.UrlSettingsViewModel.WebServiceURLViewModel;

                // Clearing the selection lets the same row be tapped again; it re-raises
                // ItemSelected with a null item, which the check below ignores.
                UrlsListView.SelectedItem = null;

                if (url == null)
                {
                    return;
                }

                url.EditCommand.Execute(null);
            };
        }
	}
}
