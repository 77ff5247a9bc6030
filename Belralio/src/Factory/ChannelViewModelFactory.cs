/*
 * Returns channel view models from the base factory with their Code lowercased. A null view model,
 * or a null Code, is passed through unchanged.
 */
using Common.Core.Factory;
using Belralio.ViewModel;
using System;

namespace Belralio.Factory
{
    class ChannelViewModelFactory : ViewModelFactoryBase<string, ChannelViewModel>, IChannelViewModelFactory
    {
        public override ChannelViewModel GetViewModel(string key)
        {
            ChannelViewModel viewModel = base.GetViewModel(key);

            if (viewModel != null)
            {
                viewModel.Code = viewModel.Code?.ToLower();
            }

            return viewModel;
        }
    }
}
