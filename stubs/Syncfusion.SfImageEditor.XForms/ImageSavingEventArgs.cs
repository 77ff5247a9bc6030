// Stand-in: Syncfusion.SfImageEditor.XForms ImageSavingEventArgs, the image being saved.
namespace Syncfusion.SfImageEditor.XForms
{
    using System;
    using System.IO;

    public class ImageSavingEventArgs : EventArgs
    {
        public ImageSavingEventArgs(Stream stream)
        {
            Stream = stream;
        }

        /// <summary>The saved image, read from the start.</summary>
        public Stream Stream { get; }
    }
}
