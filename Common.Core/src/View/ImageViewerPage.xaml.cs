/*
 * Shows an image file in a modal page with a Done button that closes it. The constructor fills the
 * view model's title, image source and path. When the editor saves, the stream is written to a
 * temp file named after the title, and the path is moved to that file.
 */
using System;
using System.Resources;
using System.Reflection;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfImageEditor.XForms;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Common.Core.Properties;
using Common.Core.ViewModel;

namespace Common.Core.View
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ImageViewerPage : ImageViewerPageXaml
  {
    public ImageViewerPage(string title, string imagePath)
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

      ViewModel.Title = title;

      DependencyService.Get<ILocalize>().SetLocale(Settings.Culture);

      ViewModel.Image = ImageSource.FromFile(imagePath);

      // This is a static assignment, so it sets the editor's localized strings for the whole
      // process, read from this assembly's resources.
      ImageEditorResourceManager.Manager =
       new ResourceManager("Common.Core.Properties.Resources",
       GetType().GetTypeInfo().Assembly);
      ViewModel.ImagePath = imagePath;
    }

    void onDoneClicked(object sender, EventArgs e)
    {
      Navigation.PopModalAsync();
    }

    private async void ImageViewerControl_OnImageSaving(object sender, ImageSavingEventArgs args)
    {
        // The temp folder path is awaited first. The path that Create returns replaces the
        // original, so later reads of ImagePath see the saved copy.
        ViewModel.ImagePath = await FileHelper.Create(ViewModel.Title, args.Stream, await DependencyService.Get<IFileSystemHelper>().GetTempFolderPath());
    }
  }

  public class ImageViewerPageXaml : BaseContentPage<ImageViewerViewModel> { }
}
