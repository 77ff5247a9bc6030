// Stand-in: Syncfusion.SfImageEditor.XForms SfImageEditor, a view that shows an image for editing and saves it.
namespace Syncfusion.SfImageEditor.XForms
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public class SfImageEditor : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SfImageEditor));

        public event EventHandler<ImageSavingEventArgs> ImageSaving;

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// A finger taps the editor's save button: raises ImageSaving with the bytes of the image
        /// (a file or stream source; nothing is raised for any other source).
        /// </summary>
        public async Task Save()
        {
            byte[] bytes = null;
            if (Source is FileImageSource file)
            {
                bytes = File.ReadAllBytes(file.File);
            }
            else if (Source is StreamImageSource streamSource)
            {
                using (var stream = await streamSource.Stream(CancellationToken.None))
                using (var copy = new MemoryStream())
                {
                    await stream.CopyToAsync(copy);
                    bytes = copy.ToArray();
                }
            }

            if (bytes != null)
            {
                ImageSaving?.Invoke(this, new ImageSavingEventArgs(new MemoryStream(bytes)));
            }
        }
    }
}
