/*
 * Lets the user pick several users through a Syncfusion autocomplete and returns the picks through
 * the OnUsersChoosed event. The constructor loads all users and any preselected ones into the view
 * model, then derives the dropdown list. Each selection change rebuilds that list so chosen users
 * drop out of it. The Done toolbar item copies the selection into User objects, raises the event,
 * then pops the page.
 */
using System.Collections.ObjectModel;
using Syncfusion.SfAutoComplete.XForms;
using Common.Core.Model;
using Common.Core.Properties;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Common.Core.Tools;
using System.Threading.Tasks;
using System;
using Common.Core.ViewModel;

namespace Common.Core.View
{
    public class UsersChooseEventArgs : EventArgs
    {
        public ObservableCollection<User> SelectedItems { get; set; }

        public UsersChooseEventArgs()
        {   
        }

        public UsersChooseEventArgs(ObservableCollection<User> selectedItems)
        {
            SelectedItems = selectedItems;
        }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseUsersPage
    {
        public event EventHandler<UsersChooseEventArgs> OnUsersChoosed;

        public ChooseUsersPage(ObservableCollectionFast<User> users, ObservableCollection<User> selectedItems, string title = null, string placeholder = null)
        {
            InitializeComponent();

            var toolbarItem = new ToolbarItem();
            toolbarItem.Text = Properties.Resources.Done;

            if (Device.RuntimePlatform == "iOS")
            {
                toolbarItem.Priority = -1; // Set top right
            }

            toolbarItem.Clicked += onDoneClicked;
            ToolbarItems.Add(toolbarItem);

            ViewModel.AllUsers = users;
            if (selectedItems != null)
            {
                // Copied as objects to match the ObservableCollection<object> that the other
                // methods cast SelectedItem to.
                ViewModel.SelectedObjects = new ObservableCollection<object>(selectedItems);
            }

            // Builds AvailableUsers from AllUsers, which must already be set above.
            refreshDropDownUsers();

            ViewModel.Title = string.IsNullOrEmpty(title) ? Properties.Resources.ChooseUser : title;
            ViewModel.Placeholder = string.IsNullOrEmpty(placeholder) ? Properties.Resources.NotSpecifiedM : placeholder;
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            autoComplete.Focus();
        }

        private async void onSelectionChanged(object sender, Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs e)
        {
            refreshDropDownUsers();
            autoComplete.IsDropDownOpen = false;

			// Focus moves to fakeEntry and returns after 200 ms; since the handler is async void,
			// the delay does not block the selection event.
			autoComplete.Unfocus();
			fakeEntry.Focus();
			await Task.Delay(200);
			autoComplete.Focus();
        }

        private void refreshDropDownUsers()
        {
            var list = new ObservableCollectionFast<User>(ViewModel.AllUsers);

            // When SelectedItem is null or of another type, the check fails and every user stays
            // available.
            if(this.autoComplete.SelectedItem is ObservableCollection<object>)
            { 
                var objs = (ObservableCollection<object>)this.autoComplete.SelectedItem;
                var users = new ObservableCollection<User>();
                // Each element is cast to User, so a non-User element throws InvalidCastException.
                foreach (User u in objs)
                {
                    users.Add(u);
                }

                if(users.Count > 0)
                {
                    list.Remove(users);
                }
            }

            // A new collection is assigned each time rather than editing the previous one in
            // place.
            ViewModel.AvailableUsers = list;
        }

        private void onDoneClicked(object sender, EventArgs e)
        {
            usersChoosed();
        }

        async void usersChoosed()
        {
            // With nothing selected, Done neither raises the event nor leaves the page.
            if(autoComplete.SelectedItem == null)
            {
                return;
            }

            var objs = (ObservableCollection<object>)autoComplete.SelectedItem;
            var users = new ObservableCollection<User>();
            foreach(User u in objs)
            {
                users.Add(u);
            }

			// Handlers run before PopAsync, while this page is still on the navigation stack.
			if (OnUsersChoosed != null)
				OnUsersChoosed(this, new UsersChooseEventArgs(users));

            await Navigation.PopAsync();
        }
    }

    public class ChooseUsersPageXaml : BaseContentPage<ChooseUsersViewModel>
    {
    }
}
