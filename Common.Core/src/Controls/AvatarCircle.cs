/*
 * Draws a round avatar: a Frame clipped to a circle holds a Grid where an image lies over an
 * initials label. Each bindable property has a change callback that updates only its own part: the
 * colour, the initials text, the size and corner radius, or the image visibility and source. The
 * constructor runs the colour and size updates once so their defaults show before any binding. A
 * tap gesture runs TapCommand when the command can execute.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// A round avatar AvatarSize across: the initials of AvatarName on the AvatarColor background
    /// (a hex string), covered by the image ImageCode (a file name or URL) when one is given.
    /// A tap runs TapCommand.
    /// </summary>
    public class AvatarCircle : ContentView
    {
        public static readonly BindableProperty AvatarColorProperty =
            BindableProperty.Create(nameof(AvatarColor), typeof(string), typeof(AvatarCircle), null,
                propertyChanged: (bindable, oldValue, newValue) => ((AvatarCircle)bindable).updateColor());

        public static readonly BindableProperty AvatarNameProperty =
            BindableProperty.Create(nameof(AvatarName), typeof(string), typeof(AvatarCircle), null,
                propertyChanged: (bindable, oldValue, newValue) => ((AvatarCircle)bindable).updateInitials());

        /// <summary>
        /// The callback fires only on a change, so the default of DefaultSize is applied by the
        /// constructor's updateSize call.
        /// </summary>
        public static readonly BindableProperty AvatarSizeProperty =
            BindableProperty.Create(nameof(AvatarSize), typeof(double), typeof(AvatarCircle), DefaultSize,
                propertyChanged: (bindable, oldValue, newValue) => ((AvatarCircle)bindable).updateSize());

        public static readonly BindableProperty ImageCodeProperty =
            BindableProperty.Create(nameof(ImageCode), typeof(string), typeof(AvatarCircle), null,
                propertyChanged: (bindable, oldValue, newValue) => ((AvatarCircle)bindable).updateImage());

        /// <summary>
        /// Has no callback, since the command is read only when a tap happens.
        /// </summary>
        public static readonly BindableProperty TapCommandProperty =
            BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(AvatarCircle), null);

        private const double DefaultSize = 40;

        /// <summary>
        /// The grey used when AvatarColor is blank or parses to Color.Default.
        /// </summary>
        private static readonly Color _defaultColor = Color.FromHex("#9199A1");

        private readonly Frame _circle;
        private readonly Label _initials;
        private readonly Image _image;

        public AvatarCircle()
        {
            _initials = new Label
            {
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                LineBreakMode = LineBreakMode.NoWrap
            };
            _image = new Image
            {
                Aspect = Aspect.AspectFill,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            // IsClippedToBounds with a corner radius of half the side crops the square image to
            // the circle; in the Grid both children share one cell, and the image, added second,
            // covers the initials when it is visible.
            _circle = new Frame
            {
                Padding = 0,
                HasShadow = false,
                IsClippedToBounds = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Content = new Grid { Children = { _initials, _image } }
            };
            Content = _circle;

            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, args) =>
            {
                // Read at tap time, so a command bound after construction is still used; it is
                // checked with a null parameter, and a tap with no command does nothing.
                var command = TapCommand;
                if (command != null && command.CanExecute(null))
                {
                    command.Execute(null);
                }
            };
            GestureRecognizers.Add(tap);

            // Initials and image need no first call, because the label starts empty and the image
            // hidden, which is what a null name and code give.
            updateColor();
            updateSize();
        }

        /// <summary>
        /// Background colour as hex text ("#RRGGBB"); empty text gives grey.
        /// </summary>
        public string AvatarColor
        {
            get { return (string)GetValue(AvatarColorProperty); }
            set { SetValue(AvatarColorProperty, value); }
        }

        /// <summary>
        /// The name whose initials are shown.
        /// </summary>
        public string AvatarName
        {
            get { return (string)GetValue(AvatarNameProperty); }
            set { SetValue(AvatarNameProperty, value); }
        }

        /// <summary>
        /// Diameter of the circle.
        /// </summary>
        public double AvatarSize
        {
            get { return (double)GetValue(AvatarSizeProperty); }
            set { SetValue(AvatarSizeProperty, value); }
        }

        /// <summary>
        /// Image file name or URL; empty shows the initials.
        /// </summary>
        public string ImageCode
        {
            get { return (string)GetValue(ImageCodeProperty); }
            set { SetValue(ImageCodeProperty, value); }
        }

        public ICommand TapCommand
        {
            get { return (ICommand)GetValue(TapCommandProperty); }
            set { SetValue(TapCommandProperty, value); }
        }

        /// <summary>
        /// The first letter of each of the first two words, upper case ("Anna Smith" gives "AS");
        /// a leading "@" is skipped.
        /// </summary>
        public static string GetInitials(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }

            // Splits on whitespace, strips leading "@" from each word, drops words that become
            // empty and keeps two: "@admin  main desk" gives "admin" and "main", and "@ Desk"
            // gives only "Desk".
            var words = name.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(word => word.TrimStart('@'))
                .Where(word => word.Length > 0)
                .Take(2);
            // One letter per kept word, so a single word gives one initial and blank input gives
            // an empty string.
            return string.Concat(words.Select(word => char.ToUpperInvariant(word[0])));
        }

        private void updateColor()
        {
            // The text is trimmed first, so " #FF0000 " still parses as red.
            var color = string.IsNullOrWhiteSpace(AvatarColor) ? Color.Default : Color.FromHex(AvatarColor.Trim());
            _circle.BackgroundColor = color.IsDefault ? _defaultColor : color;
        }

        private void updateInitials()
        {
            _initials.Text = GetInitials(AvatarName);
        }

        private void updateSize()
        {
            // Zero or a negative size falls back to 40; a size of 60 gives a corner radius of 30
            // and a font size of 24.
            var size = AvatarSize > 0 ? AvatarSize : DefaultSize;
            _circle.WidthRequest = size;
            _circle.HeightRequest = size;
            _circle.CornerRadius = (float)(size / 2);
            _initials.FontSize = size * 0.4;
        }

        private void updateImage()
        {
            var code = ImageCode;
            _image.IsVisible = !string.IsNullOrWhiteSpace(code);
            // A string converts to an ImageSource (a URI for an absolute address, otherwise a
            // file); a blank code clears the source.
            _image.Source = _image.IsVisible ? (ImageSource)code : null;
        }
    }
}
