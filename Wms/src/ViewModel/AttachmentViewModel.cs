/*
 * Wraps one Attachment for display. The constructor copies the attachment's fields, picks an icon
 * image from its file extension, and keeps the owning record's key value and table name. When
 * OpenCommand runs, it loads the original file through OriginalRepository using that key, the
 * attachment's Ndor and TableName while a Loading message shows. It then passes the result to
 * AttachmentHelper.Open.
 */
using System;
using Common.Core.Helpers;
using Common.Core.Model;
using Common.Core.ViewModel;
using Newtonsoft.Json.Linq;
using Wms.Model;
using Wms.Repository;
using Wms.Resources;
using Wms.View;
using Wms.View.Settings;
using Xamarin.Forms;

namespace Wms.ViewModel
{	
    public class AttachmentViewModel : BaseViewModel
	{
	    private Command _openCommand;
        public Command OpenCommand
	    {
	        // The command is created on first read and reused after that. The lambda reads
	        // TableName when the command runs, not when it is created, so a later change to
	        // TableName is used.
	        get { return _openCommand ?? (_openCommand = new Command(() => openAttachment(TableName))); }
        }

        /// <summary>
        /// Key of the record that owns the attachment. Together with Ndor and the table name it
        /// identifies the file to load.
        /// </summary>
        private readonly string _keyValue;
        public int Ndor { get; set; }
        public string FileName { get; set; }
        public string User { get; set; }
        public DateTime DateTimeAdd { get; set; }
        public bool IsMy { get; set; }
        public string FileExtension { get; set; }
        public string TableName { get; set; }
        public string Icon { get; set; }
        
        public AttachmentViewModel(Attachment attachment, string keyValue, string tableName)
        {
            _keyValue = keyValue;
            TableName = tableName;
            Ndor = attachment.Ndor;
            FileName = attachment.FileName;
            User = attachment.User;
            DateTimeAdd = attachment.DateTimeAdd;
            IsMy = attachment.IsMy;
            FileExtension = attachment.FileExt;
            // An attachment with no extension is matched as an empty string and gets the generic
            // icon. Matching is case-insensitive, so "Jpg" gets image.png.
            switch ((FileExtension ?? string.Empty).ToUpper())
            {
                case "DOC":
                case "DOCX":
                    Icon = "doc.png";
                    break;
                case "JPG":
                case "JPEG":
                case "PNG":
                    Icon = "image.png";
                    break;
                case "PDF":
                    Icon = "pdf.png";
                    break;
                case "PPT":
                case "PPTX":
                    Icon = "ppt.png";
                    break;
                case "RAR":
                    Icon = "rar.png";
                    break;
                case "XLS":
                case "XLSX":
                    Icon = "xls.png";
                    break;
                case "ZIP":
                    Icon = "zip.png";
                    break;
                default:
                    Icon = "document.png";
                    break;   
            }
        }

        /// <summary>
        /// This method is async void, so the command only starts it. Any exception from the load or
        /// from opening the file is not returned to the command's caller.
        /// </summary>
        private async void openAttachment(string tableName)
        {
            var file = await OriginalRepository.LoadOriginal(_keyValue, Ndor, tableName)
                .ExecuteWithLoading(WmsResources.Loading);
            AttachmentHelper.Open(file);
        }		
	}	
}
