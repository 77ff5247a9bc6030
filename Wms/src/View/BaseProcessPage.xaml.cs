/*
 * Groups several ProcessesViewModel instances into one tabbed page, one ProcessPage tab per view
 * model. The page title joins the group title with shortened tab titles, and
 * UnsubscribeFromMessages forwards to each ProcessPage tab.
 */
using System.Linq;
using Common.Core.View;
using Common.Core.ViewModel;
using Wms.Resources;
using Wms.Tools;
using Wms.ViewModel;
using Xamarin.Forms;

namespace Wms.View
{
	public partial class BaseProcessPage : BaseProcessPageXaml
    {
        #region private variables

        private bool _pendingToReread;

        #endregion
		#region constructor

		public BaseProcessPage(System.Collections.Generic.IEnumerable<ProcessesViewModel> viewModels, string groupTitle)
		: base()
        {
            InitializeComponent();

			groupTitle += ": ";
            foreach (var viewModel in viewModels)
            {
                var title = viewModel.TitleText;
                var processPage = new ProcessPage(viewModel)
                {
                    Title = title
                };

                Children.Add(processPage);

                // Titles over 10 characters keep their first 8 plus "..": group "Docs" with tabs
                // "Receiving Orders" and "Stock" gives "Docs: Receivin../Stock/".
                groupTitle += (title.Length > 10 ? title.Substring(0, 8) + ".." : title) + "/";
            }

            Title = groupTitle;

            CurrentPage = Children.FirstOrDefault();
        }

        #endregion

        #region overrided methods

        public override void UnsubscribeFromMessages()
        {
            // Children that are not ProcessPage are skipped by the null-conditional call.
            foreach (var child in Children)
            {
                (child as ProcessPage)?.UnsubscribeFromMessages();
            }
        }

        #endregion
    }

	public class BaseProcessPageXaml : BaseTabbedPage<ProcessesViewModel>
	{

		public BaseProcessPageXaml(ProcessesViewModel viewModel) : base(viewModel)
		{
        }


        protected BaseProcessPageXaml() {}
    }
}
