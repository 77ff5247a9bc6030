/*
 * Page that shows a task's documentation. It sets the view model's title, fills its Originals
 * collection from the given list, and opens whichever attachment the user taps.
 */
#pragma warning disable RECS0145

using System.Collections;

namespace Wms.View
{
	using System.CodeDom.Compiler;
	using Common.Core.ViewModel;
	using Wms.ViewModel;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	public partial class TaskDocumentationPage : TaskDocumentationPageXaml
	{
        public TaskDocumentationPage(IList originals, string title)
        {
            ViewModel.Title = title;
            InitializeComponent();
            ViewModel.Originals.Reset(originals);
        }

	    private void onOriginalSelected(object sender, SelectedItemChangedEventArgs selectedItemChangedEventArgs)
	    {
	        // Clearing the selection lets the same item fire again when tapped twice; items that
	        // are not AttachmentViewModel are ignored.
	        Originals.SelectedItem = null;
            (selectedItemChangedEventArgs.SelectedItem as AttachmentViewModel)
	            ?.OpenCommand.Execute(null);
	    }
	}
}
