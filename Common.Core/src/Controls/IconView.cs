using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// A small icon image (Source, a file name) meant to be drawn in the Foreground colour.
    /// Plain Xamarin.Forms has no image tint, so Foreground is kept for a platform renderer or
    /// effect to apply; the image itself is the Image base class.
    /// </summary>
    public class IconView : Image
    {
        public static readonly BindableProperty ForegroundProperty =
            BindableProperty.Create(nameof(Foreground), typeof(Color), typeof(IconView), Color.Default);

        public IconView()
        {
            Aspect = Aspect.AspectFit;
        }

        public Color Foreground
        {
            get { return (Color)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }
    }
}
