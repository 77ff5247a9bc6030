/*
 * Grid-based view whose child elements are defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChannelCounters : Grid
    {
        public ChannelCounters()
        {
            // Builds the XAML-defined children; without this call the grid stays empty.
            InitializeComponent();
        }
    }
}
