/*
 * Content page for processes; its constructor passes the given ProcessesViewModel straight to the
 * base page.
 */
namespace Wms.View
{
	using Common.Core.ViewModel;
	using Wms.ViewModel;

	public class ProcessPageXaml : BaseContentPage<ProcessesViewModel>
	{
	    public ProcessPageXaml(ProcessesViewModel processesViewModel)
            :base(processesViewModel)
        {

	    }
	}
}
