using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// A button drawn as an image only. Image takes a file name and ImageAspect says how the image
    /// fills the button; both are forwarded to Xamarin.Forms.ImageButton's Source and Aspect.
    /// Clicked and Command are the base class's own.
    /// </summary>
    public class ImageButton : Xamarin.Forms.ImageButton
    {
        public static readonly BindableProperty ImageProperty =
            BindableProperty.Create(nameof(Image), typeof(FileImageSource), typeof(ImageButton), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ImageButton)bindable).Source = (FileImageSource)newValue);

        public static readonly BindableProperty ImageAspectProperty =
            BindableProperty.Create(nameof(ImageAspect), typeof(Aspect), typeof(ImageButton), Aspect.AspectFit,
                propertyChanged: (bindable, oldValue, newValue) => ((ImageButton)bindable).Aspect = (Aspect)newValue);

        public FileImageSource Image
        {
            get { return (FileImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public Aspect ImageAspect
        {
            get { return (Aspect)GetValue(ImageAspectProperty); }
            set { SetValue(ImageAspectProperty, value); }
        }
    }
}
