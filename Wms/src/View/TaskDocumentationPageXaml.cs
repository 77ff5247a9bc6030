/*
 * Non-generic base for TaskDocumentationPage, binding it to TaskDetailsViewModel.
 */
namespace Wms.View
{
	using Common.Core.ViewModel;
	using Wms.ViewModel;

	public class TaskDocumentationPageXaml : BaseContentPage<TaskDetailsViewModel>
	{

	}
}
