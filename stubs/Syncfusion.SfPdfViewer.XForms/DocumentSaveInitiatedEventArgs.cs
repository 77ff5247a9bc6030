// Stand-in: Syncfusion.SfPdfViewer.XForms DocumentSaveInitiatedEventArgs, the document being saved.
namespace Syncfusion.SfPdfViewer.XForms
{
    using System;
    using System.IO;

    public class DocumentSaveInitiatedEventArgs : EventArgs
    {
        public DocumentSaveInitiatedEventArgs(Stream saveStream)
        {
            SaveStream = saveStream;
        }

        /// <summary>The document to save, read from the start.</summary>
        public Stream SaveStream { get; }
    }
}
