/*
 * Builds the XAML components when constructed, then refreshes the view model's elements once the
 * page has loaded.
 */
using System;
using Xamarin.Forms;

namespace Belralio.View
{
    public partial class ChannelTypesPage : ChannelTypesPageXaml
    {
        public ChannelTypesPage()
        {
            InitializeComponent();
		}

        protected override async void OnLoaded()
        {
            base.OnLoaded();
            // Runs only after the base load handling.
            await ViewModel.RefreshElements();
        }
    }
}
