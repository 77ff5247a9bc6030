/*
 * Builds a menu-page header view with a round user photo, a name label and a row of three icon
 * buttons for feed, chats and profile, each raising its own tap event. The constructor creates the
 * child views and then calls gridView, which lays them out and wires up the taps. Four bindable
 * properties push later changes into those children through static change callbacks. On iOS the
 * taps come from the ImageButton Clicked events. On other platforms they come from the gesture
 * StackLayout Tapping events, and these are forwarded only while the MasterDetailPage menu is
 * presented.
 */
using Common.Core;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;
using StackLayout = MR.Gestures.StackLayout;
using TapEventArgs = MR.Gestures.TapEventArgs;

namespace Belralio.Controls
{
    public class MenuPageHeader : ContentView
    {
        /// <summary>
        /// The children are created before gridView runs, because gridView reads and adds every one
        /// of them; the change callbacks later reach the same instances through the readonly
        /// fields.
        /// </summary>
        public MenuPageHeader()
        {
            _userName = new Label
            {
                BackgroundColor = Color.Transparent,
                FontSize = 20,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
            };
            _userPhoto = new CachedImage
            {
                Margin = 0,
                LoadingPlaceholder = "user_photo.png",
                ErrorPlaceholder = "user_photo.png",
                DownsampleToViewSize = true,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            _feedIcon = new Common.Core.Controls.ImageButton
            {
                Image = Device.RuntimePlatform == Device.iOS ? "feed_menu_black.png" : "feed_menu.png",
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 32,
                HeightRequest = 32,
            };
            _chatsIcon = new Common.Core.Controls.ImageButton
            {
                Image = Device.RuntimePlatform == Device.iOS ? "chat_black.png" : "chat.png",
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 32,
                HeightRequest = 32,
            };
            _profileIcon = new Common.Core.Controls.ImageButton
            {
                Image = Device.RuntimePlatform == Device.iOS ? "profile_menu_black.png" : "profile_menu.png",
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 32,
                HeightRequest = 32,
            };
            _feedIconStack = new StackLayout
            {
                Margin = 0,
                Padding = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };
            _chatsIconStack = new StackLayout
            {
                Margin = 0,
                Padding = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };
            _profileIconStack = new StackLayout
            {
                Margin = 0,
                Padding = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };
            gridView();
        }

        /// <summary>
        /// Subscribers receive the sender passed by the underlying Clicked or Tapping handler; on
        /// iOS the event args are a fresh, empty TapEventArgs.
        /// </summary>
        public event System.EventHandler<TapEventArgs> ProfileTapped;
        public event System.EventHandler<TapEventArgs> ChatTapped;
        public event System.EventHandler<TapEventArgs> FeedTapped;

        public bool IsVisibleBelralioIcons
        {
            get { return (bool)GetValue(IsVisibleBelralioIconsProperty); }
            set { SetValue(IsVisibleBelralioIconsProperty, value); }
        }

        public string IconUrl
        {
            get { return (string)GetValue(IconUrlProperty); }
            set { SetValue(IconUrlProperty, value); }
        }

        public string UserNameBelralio
        {
            get { return (string)GetValue(UserNameBelralioProperty); }
            set { SetValue(UserNameBelralioProperty, value); }
        }

        public Color LabelTextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        /// <summary>
        /// Change callbacks do not run for a property's default value, so this copies the current
        /// name, color and visibility into the children once at construction.
        /// </summary>
        private void gridView()
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            // On phones and tablets the photo is fixed at 60x60; on desktop it has no size request
            // and fits whatever the grid cell gives it.
            if (Device.Idiom != TargetIdiom.Desktop)
            {
                _userPhoto.WidthRequest = 60;
                _userPhoto.HeightRequest = 60;
            }
            _userName.Text = UserNameBelralio;
            _userName.TextColor = LabelTextColor;
            // A chained assignment, so all three icons always share one visibility.
            _chatsIcon.IsVisible = _profileIcon.IsVisible = _feedIcon.IsVisible = IsVisibleBelralioIcons;

            grid.Padding = new Thickness(10, 10, 0, 0);
            grid.RowSpacing = 2;
            // Row 0 sizes to the photo and name, and row 1 holds the icons at a fixed 35 units.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
            // Four equal star columns share the width left after the 10-unit left padding; a
            // 300-wide header gives (300 - 10) / 4 = 72.5 per column.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The photo sits in column 0 and spans both rows; the name spans columns 1–3 of row 0,
            // and the three icon stacks fill columns 1, 2 and 3 of row 1.
            grid.Children.Add(_userPhoto, 0, 0);
            grid.Children.Add(_userName, 1, 0);
            grid.Children.Add(_feedIconStack, 1, 1);
            grid.Children.Add(_chatsIconStack, 2, 1);
            grid.Children.Add(_profileIconStack, 3, 1);

            _userPhoto.Transformations.Add(new CircleTransformation());
            Grid.SetRowSpan(_userPhoto, 2);
            // This overrides the Start alignment set in the constructor, so the name is centered
            // across its three spanned columns.
            _userName.HorizontalTextAlignment = TextAlignment.Center;
            Grid.SetColumnSpan(_userName, 3);

            // On iOS the buttons' own Clicked events raise the public events directly, with no
            // check of the menu state; other platforms listen on the wrapping stacks and go
            // through handleTappedCommand.
            if (Device.RuntimePlatform == Device.iOS)
            {
                _feedIcon.Clicked += feedIcon_Clicked;
                _chatsIcon.Clicked += chatsIcon_Clicked;
                _profileIcon.Clicked += profileIcon_Clicked;
            }
            else
            {
                _feedIconStack.Tapping += (sender, args) => handleTappedCommand(FeedTapped, sender, args);
                _chatsIconStack.Tapping += (sender, args) => handleTappedCommand(ChatTapped, sender, args);
                _profileIconStack.Tapping += (sender, args) => handleTappedCommand(ProfileTapped, sender, args);
            }

            _feedIconStack.Children.Add(_feedIcon);
            _chatsIconStack.Children.Add(_chatsIcon);
            _profileIconStack.Children.Add(_profileIcon);

            Content = grid;
        }

        /// <summary>
        /// Clicked supplies only EventArgs, so a new TapEventArgs is built to match the public
        /// event signature.
        /// </summary>
        private void feedIcon_Clicked(object sender, System.EventArgs e)
        {
            FeedTapped?.Invoke(sender, new TapEventArgs());
        }

        private void chatsIcon_Clicked(object sender, System.EventArgs e)
        {
            ChatTapped?.Invoke(sender, new TapEventArgs());
        }

        private void profileIcon_Clicked(object sender, System.EventArgs e)
        {
            ProfileTapped?.Invoke(sender, new TapEventArgs());
        }

        /// <summary>
        /// A value that is not a string, including null, is ignored, so the photo keeps its
        /// previous source.
        /// </summary>
        private static void iconUrlChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var header = bindable as MenuPageHeader;
            if (header == null)
            {
                return;
            }

            if (newvalue is string)
            {
                header._userPhoto.Source = (string)newvalue;
            }
        }

        /// <summary>
        /// Non-bool values are ignored; otherwise all three icons take the new visibility together.
        /// </summary>
        private static void isVisibleBelralioIconsChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var header = bindable as MenuPageHeader;
            if (header == null)
            {
                return;
            }

            if (newvalue is bool)
            {
                header._chatsIcon.IsVisible = header._profileIcon.IsVisible = header._feedIcon.IsVisible = (bool)newvalue;
            }
        }

        /// <summary>
        /// A null name is not a string, so the label keeps its old text rather than being cleared.
        /// </summary>
        private static void userNameBelralioChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var header = bindable as MenuPageHeader;
            if (header == null)
            {
                return;
            }

            if (newvalue is string)
            {
                header._userName.Text = (string)newvalue;
            }
        }

        /// <summary>
        /// The label color changes only when the new value is a Color; any other value leaves the
        /// current color unchanged.
        /// </summary>
        private static void textColorChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var header = bindable as MenuPageHeader;
            if (header == null)
            {
                return;
            }

            Color textClolor = newvalue is Color ? (Color)newvalue : new Color();
            if (newvalue is Color)
            {
                header._userName.TextColor = textClolor;
            }
        }

        /// <summary>
        /// The tap is forwarded only when the app's MainPage is a MasterDetailPage whose menu is
        /// currently presented and the event has subscribers. If MainPage is any other page, or the
        /// menu is closed, the tap is dropped.
        /// </summary>
        private void handleTappedCommand(System.EventHandler<TapEventArgs> tappedCommand, object sender, TapEventArgs e)
        {
            var masterDetailPage = ApplicationBase.Current.MainPage as MasterDetailPage;
            if (masterDetailPage != null
                && masterDetailPage.IsPresented
                && tappedCommand != null)
            {
                tappedCommand.Invoke(sender, e);
            }
        }

        /// <summary>
        /// Each of these is assigned once in the constructor; gridView and the static callbacks
        /// only change their properties.
        /// </summary>
        private readonly Label _userName;
        private readonly CachedImage _userPhoto;
        private readonly Common.Core.Controls.ImageButton _feedIcon;
        private readonly Common.Core.Controls.ImageButton _chatsIcon;
        private readonly Common.Core.Controls.ImageButton _profileIcon;
        private readonly StackLayout _feedIconStack;
        private readonly StackLayout _chatsIconStack;
        private readonly StackLayout _profileIconStack;

        /// <summary>
        /// Defaults to true, so the icons show unless a binding or setter sets this to false.
        /// </summary>
        public static readonly BindableProperty IsVisibleBelralioIconsProperty = BindableProperty.Create(
            "IsVisibleBelralioIcons",
            typeof(bool),
            typeof(MenuPageHeader),
            true,
            BindingMode.OneWay,
            null,
            isVisibleBelralioIconsChanged
            );

        /// <summary>
        /// The default matches the photo's loading and error placeholders, but it is never passed
        /// to iconUrlChanged, so the photo's Source stays unset until IconUrl is assigned.
        /// </summary>
        public static readonly BindableProperty IconUrlProperty = BindableProperty.Create(
            "IconUrl",
            typeof(string),
            typeof(MenuPageHeader),
            "user_photo.png",
            BindingMode.OneWay,
            null,
            iconUrlChanged
            );

        /// <summary>
        /// Defaults to an empty string, which gridView copies into the label at construction.
        /// </summary>
        public static readonly BindableProperty UserNameBelralioProperty = BindableProperty.Create(
            "UserNameBelralio",
            typeof(string),
            typeof(MenuPageHeader),
            string.Empty,
            BindingMode.OneWay,
            null,
            userNameBelralioChanged
            );

        /// <summary>
        /// Registered under the name "LabelTextColor" to match the CLR property, even though the
        /// field is named TextColorProperty; the default is white.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            "LabelTextColor",
            typeof(Color),
            typeof(MenuPageHeader),
            Color.White,
            BindingMode.OneWay,
            null,
            textColorChanged
            );
    }
}
