/*
 * Network-error page: InitializeComponent builds the page, then the constructor sets the view
 * model's ErrorMessage to the long connection-error resource text.
 */
using Xamarin.Forms;
using Common.Core.ViewModel;
using Xamarin.Forms.Xaml;
using Common.Core.Properties;

namespace Common.Core.View
{
    public partial class NetworkConnectionError : NetworkConnectionErrorXaml
    {
        public NetworkConnectionError()
        {
            InitializeComponent();
            ViewModel.ErrorMessage = Properties.Resources.ConnectionErrorLongText;
        }
    }

    /// <summary>
    /// Closes BaseContentPage over ErrorViewModel and adds nothing of its own.
    /// </summary>
    public class NetworkConnectionErrorXaml : BaseContentPage<ErrorViewModel>
    {
        public NetworkConnectionErrorXaml()
        {
        }
    }
}
