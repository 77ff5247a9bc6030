/*
 * Shows a tappable user picker made of a photo, a title and a name label, and forwards taps as an
 * OnClick event. Bindable properties push each new value straight into the child controls through
 * change callbacks, replacing null or empty input with the placeholder image or resource texts.
 * Because those callbacks run only when a value changes, the constructor sets the same defaults
 * directly.
 */
namespace Common.Core.Controls
{
  using System;
  using Common.Core.Model;
  using Common.Core.Properties;
  using Common.Core.Tools;
  using Xamarin.Forms;
  using Xamarin.Forms.Xaml;


  /// <summary>
  /// ChooseUserView.
  /// </summary>
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ChooseUserView : Grid
	{

    #region vars
    
    /// <summary>
    /// Only a null photo falls back to the placeholder image; any other string, including an empty
    /// one, is used as the image source.
    /// </summary>
    public static BindableProperty PhotoProperty = BindableProperty.Create("Photo", typeof(string), typeof(ChooseUserView), _photoPlaceholder, BindingMode.OneWay, null, (bindable, oldVal, newVal) => { ((ChooseUserView)bindable).userImage.Source = newVal == null ? _photoPlaceholder : newVal.ToString(); });
    public static BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(ChooseUserView), Properties.Resources.Responsible, BindingMode.OneWay, null, (bindable, oldVal, newVal) => { ((ChooseUserView)bindable).titleLabel.Text = string.IsNullOrEmpty((string)newVal) ? Properties.Resources.Responsible : (string)newVal; });
    public static BindableProperty UserNameProperty = BindableProperty.Create("UserName", typeof(string), typeof(ChooseUserView), Properties.Resources.NotSpecifiedM, BindingMode.OneWay, null, (bindable, oldVal, newVal) => 
    { 
      ChooseUserView view = (ChooseUserView)bindable;
      var container = (string)newVal;
      // A null or empty name shows the not-specified text in gray so it reads as a placeholder,
      // while a real name is shown in black.
      if (string.IsNullOrEmpty(container))
      {
        view.userLabel.Text = Properties.Resources.NotSpecifiedM;
        view.userLabel.TextColor = Color.Gray;
      }
      else
      {
        view.userLabel.Text = container;
        view.userLabel.TextColor = Color.Black;
      }
    });
    public static BindableProperty UsersCollectionProperty = BindableProperty.Create("UsersCollection", typeof(ObservableCollectionFast<User>), typeof(ChooseUserView), null);

    private const string _photoPlaceholder = "profile_gray.png";

    #endregion


    #region ctor

    public ChooseUserView()
		{
			// Must run first, because it builds the named child controls that the following lines
			// and the property callbacks write to.
			InitializeComponent();
      this.userImage.Source = _photoPlaceholder;
      this.titleLabel.Text = Properties.Resources.Responsible;
      this.userLabel.Text = Properties.Resources.NotSpecifiedM;
      this.userLabel.TextColor = Color.Gray;
    }

    #endregion


    #region public prop

    /// <summary>
    /// URL изображения
    /// </summary>
    public string Photo
    {
      get { return (string)GetValue(PhotoProperty); }
      set { SetValue(PhotoProperty, value); }
    }

    /// <summary>
    /// Заголовок
    /// </summary>
    public string Title
    {
      get { return (string)GetValue(TitleProperty); }
      set { SetValue(TitleProperty, value); }
    }

    /// <summary>
    /// Имя лица
    /// </summary>
    public string UserName
    {
      get { return (string)GetValue(UserNameProperty); }
      set { SetValue(UserNameProperty, value); }
    }

    /// <summary>
    /// Список лиц
    /// </summary>
    public ObservableCollectionFast<User> UsersCollection { get { return (ObservableCollectionFast<User>)GetValue(UsersCollectionProperty); } set { SetValue(UsersCollectionProperty, value); } }

    #endregion

    /// <summary>
    /// Tap handler that re-raises the tap as OnClick with this view as sender; with no subscribers
    /// nothing happens.
    /// </summary>
    void onChooseUserTapped(object sender, EventArgs e)
    {
      this.OnClick?.Invoke(this, new EventArgs());
    }

    public event EventHandler<EventArgs> OnClick;
  }
}
