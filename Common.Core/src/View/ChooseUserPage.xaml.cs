/*
 * Shows an autocomplete list of users and reports which one was picked. The constructor stores the
 * user collection, title and placeholder in the view model and adds a Done toolbar button. Either
 * a selection change in the autocomplete or a Done tap runs the same routine. That routine raises
 * OnUserChoosed with the matching user, then pops the page.
 */
namespace Common.Core.View
{
  using System;

  using Common.Core.Model;
  using Controls;
  using Properties;
  using Tools;
  using ViewModel;
  using Syncfusion.SfAutoComplete.XForms;

  using Xamarin.Forms;
  using Xamarin.Forms.Xaml;

  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ChooseUserPage : ChooseUserPageXaml
  {
    public event EventHandler<UserChooseEventArgs> OnUserChoosed;


    public ChooseUserPage(ObservableCollectionFast<User> users, string title = null, string placeholder = null)
    {
      InitializeComponent();

      var toolbarItem = new ToolbarItem
      {
        Text = Properties.Resources.Done,
      };

      if (Device.RuntimePlatform == Device.iOS)
      {
        toolbarItem.Priority = -1;
      }

      toolbarItem.Clicked += this.onDoneClicked;
      this.ToolbarItems.Add(toolbarItem);

      this.ViewModel.AllUsers = users;
      // A null or empty title or placeholder falls back to the resource text.
      this.ViewModel.Title = string.IsNullOrEmpty(title) ? Properties.Resources.ChooseUser : title;
      this.ViewModel.Placeholder = string.IsNullOrEmpty(placeholder) ? Properties.Resources.NotSpecifiedM : placeholder;
      this.autoComplete.Focus();
    }


    protected override void OnLoaded()
    {
      base.OnLoaded();

      this.autoComplete.Focus();
    }
    

    private void onSelectionChanged(object sender, Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs e)
    {
      this.userChoosed();
    }


    private void onDoneClicked(object sender, EventArgs e)
    {
      this.userChoosed();
    }


    /// <summary>
    /// With nothing selected (index -1) the page closes without raising the event. Subscribers are
    /// notified before the pop starts.
    /// </summary>
    private async void userChoosed()
    {
      if (this.autoComplete.SelectedIndex >= 0)
      {
        // The selected index is used as a position in AllUsers, so SelectedIndex 2 reports
        // AllUsers[2].
        this.OnUserChoosed?.Invoke(this, new UserChooseEventArgs(this.ViewModel.AllUsers[this.autoComplete.SelectedIndex]));
      }

      await this.Navigation.PopAsync();
    }
  }

  public class ChooseUserPageXaml : BaseContentPage<ChooseUserViewModel>
  {
  }

  public class UserChooseEventArgs : EventArgs
  {
    public User CurrentUser { get; set; }


    /// <summary>
    /// Leaves CurrentUser null until it is set.
    /// </summary>
    public UserChooseEventArgs()
    {
    }


    public UserChooseEventArgs(User user)
    {
      this.CurrentUser = user;
    }
  }
}
