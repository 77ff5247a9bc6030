/*
 * Shows a PDF in a modal page with a Done button that closes it. The constructor only stores the
 * path, and the document is read into memory and loaded once the page has loaded. When the viewer
 * saves, the stream is written to a temp file named after the title.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfPdfViewer.XForms;
using Common.Core.Helpers;
using Common.Core.ViewModel;
using Common.Core.Interfaces;
using Common.Core.Properties;

namespace Common.Core.View
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class PdfViewerPage : PdfViewerPageXaml
  {
    /// <summary>
    /// Set once in the constructor and read later in OnLoaded.
    /// </summary>
    private string _docPath = string.Empty;

    public PdfViewerPage(string title, string documentPath)
    {
      InitializeComponent();

      var toolbarItem = new ToolbarItem
      {
        Text = Common.Core.Properties.Resources.Done
      };

      if (Device.RuntimePlatform == Device.iOS)
      {
        toolbarItem.Priority = -1;
      }

      toolbarItem.Clicked += onDoneClicked;
      ToolbarItems.Add(toolbarItem);

      _docPath = documentPath;

      ViewModel.Title = title;
    }

    protected override async void OnLoaded()
    {
        base.OnLoaded();

        Stream stream = new MemoryStream(await FileHelper.GetFileData(_docPath));
        pdfViewerControl.LoadDocument(stream);
    }

    void onDoneClicked(object sender, EventArgs e)
    {
      Navigation.PopModalAsync();
    }

    private async void PdfViewerControl_OnDocumentSaveInitiated(object sender, DocumentSaveInitiatedEventArgs args)
    {
      // The returned path is not kept, so _docPath still names the original document.
      await FileHelper.Create(ViewModel.Title, args.SaveStream, await DependencyService.Get<IFileSystemHelper>().GetTempFolderPath());
    }
  }

  public class PdfViewerPageXaml : BaseContentPage<PdfViewerViewModel> { }
}
