/*
 * Declares a page typed to ChatsViewModel, adding nothing beyond its generic base.
 */
using Belralio.ViewModel;
using Xamarin.Forms;

namespace Belralio.View
{
    public class ChatsPageXaml : BelralioContentPageBase<ChatsViewModel>
    {
        public ChatsPageXaml() : base()
        {
        }
    }
}
