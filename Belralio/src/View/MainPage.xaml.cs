/*
 * Builds the app's tabbed main page from feed, lists, optional chats and profile tabs, with tab
 * icons set only on iOS. The chats tab appears only when the current channel has messaging
 * enabled, so there are three or four tabs. On its first appearance in the process, the page
 * starts a background reminder sync, guarded by a static flag that all instances share. Whenever
 * the selected tab changes, its title is copied to the view model's Title.
 */
namespace Belralio.View
{
	using System;
	using System.Threading.Tasks;

	using Belralio.Factory;
	using Belralio.Model;
	using Belralio.ViewModel;

	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	using global::Belralio.Helpers;
	using Settings = global::Belralio.Settings;

	/// <summary>Основная страница.</summary>
	public partial class MainPage
	{
	    #region Fields

		/// <summary>Flag of synchronization reminders.</summary>
		private static bool _remindersSynchronized;
        
		#endregion

		#region Properties

		/// <summary>Gets the profile view model.</summary>
		private ProfileViewModel _profileViewModel
		{
			// Each read builds a new view model: the factory picks one by the current channel's
			// code, and that same channel is then set as its user model.
			get
			{
				var userChannel = Settings.CurrentChannel;
				var profileViewModel = DependencyService.Get<IProfileViewModelFactory>().GetViewModel(userChannel.Code);
				profileViewModel.SetUserModel(userChannel);
				return profileViewModel;
			}
		}

		#endregion

		#region Constructors and Destructors

		/// <summary>Initializes a new instance of the <see cref="MainPage"/> class.</summary>
		public MainPage()
		{
			this.InitializeComponent();
			this.CurrentPageChanged += this.onCurrentPageChanged;
			// On other platforms the icon is an empty string, so only iOS tabs show images.
			this.Children.Add(new HubFeedPage { Icon = Device.RuntimePlatform == Device.iOS ? "feed_menu.png" : string.Empty });
            this.Children.Add(new HubListsPage { Icon = Device.RuntimePlatform == Device.iOS ? "list.png" : string.Empty });
            if (Settings.CurrentChannel.Messaging)
            {
                this.Children.Add(new ChatsPage { Icon = Device.RuntimePlatform == Device.iOS ? "chats.png" : string.Empty });
            }
			// The profile tab is added last, so it stays the final tab whether or not chats is
			// present.
			this.Children.Add(new ProfilePage(this._profileViewModel) { Icon = Device.RuntimePlatform == Device.iOS ? "profile_menu.png" : string.Empty });
		}

		#endregion

		#region Public Methods and Operators

		/// <summary>Called when the Page becomes visible.</summary>
		protected override void OnAppearing()
		{
            base.OnAppearing();

			if (_remindersSynchronized)
			{
				return;
			}

			// The flag is set before the sync starts and never reset, so even with several
			// MainPage instances the sync is started at most once per process.
			_remindersSynchronized = true;
			// The sync runs on the thread pool and is not awaited, so OnAppearing returns without
			// waiting for it.
			Task.Run(
				async () =>
				{
					await ReminderService.SyncReminders();
				});
		}

		#endregion

		#region Methods

		/// <summary>Called the current page changed.</summary>
		/// <param name="sender">Sender.</param>
		/// <param name="eventArgs">Event arsg.</param>
		private void onCurrentPageChanged(object sender, EventArgs eventArgs)
		{
			// When no tab is selected there is no title to copy, so the view model's title is left
			// as it was.
			if (this.CurrentPage == null)
			{
				return;
			}

			this.ViewModel.Title = this.CurrentPage.Title;
		}

		#endregion
	}

	public class MainPageXaml : MainPageBase
	{
		public MainPageXaml()
		{
		}
	}
}
