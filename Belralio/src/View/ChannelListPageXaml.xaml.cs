/*
 * Defines a page whose generic base is typed to ChannelListViewModel; its two constructors either
 * leave setup to the base default or hand the base a view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

using FFImageLoading.Forms;

using Belralio.ViewModel;

namespace Belralio.View
{
    public class ChannelListPageXaml : BelralioContentPageBase<ChannelListViewModel>
    {
        public ChannelListPageXaml() { }

        public ChannelListPageXaml(ChannelListViewModel viewModel) : base(viewModel) { }
    }
}
