/*
 * Shows a label file for local printing. On load it downloads the named file into the temp folder,
 * points the Print control at it and records the path among the temporary files. A toolbar button
 * prints the file through a platform print service, and a back item closes the page and then runs
 * the supplied callback for the next label.
 */
using System;
using Common.Core;
using Common.Core.Controls;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Common.Core.Tools;
using Wms.Controls;
using Wms.Resources;
using Wms.ViewModel;
using Xamarin.Forms;

namespace Wms.View
{
    public partial class LocalPrintPage : LocalPrintPageXaml
    {
        private string _filePath;
        private readonly string _fileName;
        private readonly Action _printNextLabel;

        public string FilePath
        {
            get
            {
                return _filePath;
            }
            set
            {
                // Keeps the Print control's Uri in step with the path, including a null path after
                // a failed download.
                Print.Uri = value;
                _filePath = value;
            }
        }

        public LocalPrintPage(string fileName, Action printNextLabel)
        {
            _fileName = fileName;
            _printNextLabel = printNextLabel;

            init();
        }

        private void init()
        {
            InitializeComponent();

            // Printing runs on the main thread through the platform IWebViewPrintService and uses
            // whatever FilePath holds at the time of the tap.
            PrintButton.Command = new Command(() => Device.BeginInvokeOnMainThread(
                () => DependencyService.Get<IWebViewPrintService>().Print(Print, FilePath)));

            var nextPrintPrevPageItem = new ToolbarItem
            {
                Text = WmsResources.Back,
                Order = ToolbarItemOrder.Primary,
                Icon = "accept_white.png"
            };

            nextPrintPrevPageItem.Clicked += (sender, args) =>
            {
                // Pops this page before invoking the callback, so the next label's flow starts
                // from the previous page.
                Navigation.SmartPop(true);
                _printNextLabel();
            };

            ToolbarItems.Add(nextPrintPrevPageItem);
        }

        protected override async void OnLoaded()
        {
            base.OnLoaded();

            if(string.IsNullOrWhiteSpace(_fileName))
            {
                ApplicationBase.Current.ShowToast(WmsResources.LabelFormIsNotSet);

                return;
            }

            var localFilePath = await FileDownloader.DownloadFile(
                await DependencyService.Get<IFileSystemHelper>().GetTempFolderPath(),
                _fileName,
                _fileName.GetFileUrl(),
                false);

            FilePath = localFilePath;

            if (FilePath == null)
            {
                return;
            }

            // Reads the list, adds the new path and assigns the list back to the setting.
            var temporaryFilesList = Common.Core.Helpers.Settings.TemporaryFiles;

            temporaryFilesList.Add(FilePath);

            Common.Core.Helpers.Settings.TemporaryFiles = temporaryFilesList;
        }
    }

    public class LocalPrintPageXaml : Common.Core.ViewModel.BaseContentPage<LocalPrintViewModel>
    {
    }
}
