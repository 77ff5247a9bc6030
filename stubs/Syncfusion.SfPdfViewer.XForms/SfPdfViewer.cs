// Stand-in: Syncfusion.SfPdfViewer.XForms SfPdfViewer, a view that shows a PDF document and saves it.
namespace Syncfusion.SfPdfViewer.XForms
{
    using System;
    using System.IO;
    using Xamarin.Forms;

    public class SfPdfViewer : View
    {
        byte[] document;

        public event EventHandler<DocumentSaveInitiatedEventArgs> DocumentSaveInitiated;

        /// <summary>Reads the whole document from the stream's current position.</summary>
        public void LoadDocument(Stream stream)
        {
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                document = copy.ToArray();
            }
        }

        /// <summary>
        /// A finger taps the viewer's save button: raises DocumentSaveInitiated with the loaded
        /// document (nothing is raised before a document is loaded).
        /// </summary>
        public void Save()
        {
            if (document != null)
            {
                DocumentSaveInitiated?.Invoke(this, new DocumentSaveInitiatedEventArgs(new MemoryStream(document)));
            }
        }
    }
}
