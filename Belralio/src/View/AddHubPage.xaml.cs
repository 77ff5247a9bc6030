/*
 * Backs the page where a new post or a repost is written and sent. Each constructor fills the view
 * model first, then calls initialize, which builds the UI, adds the send toolbar item and wires
 * tag suggestions. Sending goes through addHub, which raises IsAddingNewHub through AddingHub
 * while Publish runs and closes the page only on success.
 */
using System;
using Common.Core.Converters;
using Belralio.Factory;
using Belralio.Model;
using Belralio.Resources;
using Belralio.ViewModel;
using Belralio.ViewModel.ContextHelp;
using FFImageLoading.Transformations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddHubPage
	{
		public AddHubPage()
		{
			ViewModel.PlaceHolder = BelralioResources.EnterMessage;

			initialize();

			ViewModel.ForRepost = false;
		}

		public AddHubPage(string sourceHubId)
		{
			ViewModel.SourceHubId = sourceHubId;
			ViewModel.ForRepost = true;
			ViewModel.Title = BelralioResources.RePost;
			ViewModel.PlaceHolder = BelralioResources.RepostMessage;

			var hubViewModel = DependencyService.Get<IHubViewModelFactory>().GetViewModel(sourceHubId);

			// If the source is itself a repost, the post it shared is shown instead; only one
			// level of SourceHub is followed.
			if (hubViewModel.SourceHub != null)
			{
				hubViewModel = DependencyService.Get<IHubViewModelFactory>().GetViewModel(hubViewModel.SourceHub);
			}

			ViewModel.Icon = hubViewModel.Icon;
			ViewModel.ChannelName = hubViewModel.ChannelName;
			ViewModel.TimeStamp = hubViewModel.TimeStamp;
			ViewModel.Description = hubViewModel.Description;
			ViewModel.IconUrl = hubViewModel.IconUrl;

			initialize();
		}

		private async void addHub()
		{
			var message = Message.Editor.Text;

			// A repost's text is optional: without it the source post is shared as is.
			if (string.IsNullOrWhiteSpace(message) && !ViewModel.ForRepost)
				return;

			// Stops a second send, such as a double tap, while a publish is still being awaited.
			if (ViewModel.IsAddingNewHub)
				return;

			// IsAddingNewHub stays true for the whole block and is cleared on dispose, even when
			// Publish throws.
			using (new AddingHub(ViewModel))
			{
				try
				{
					await ViewModel.Publish(message);

					await Navigation.PopAsync();
				}
				catch (Exception)
				{
					// The page stays open so the message can be sent again.
				}
			}
		}

		#region private members

		private void initialize()
		{
			ViewModel.IsAddingNewHub = false;

			InitializeComponent();

			var sendToolbarItem = new ToolbarItem() { Text = BelralioResources.SendPost };
			sendToolbarItem.Clicked += (sender, args) =>
			{
				addHub();
			};

			ToolbarItems.Add(sendToolbarItem);

			var helpViewModel = new HubEditorHelpViewModel();

			Message.ViewModel = helpViewModel;
			// The placeholder is copied only once, here, so both constructors set PlaceHolder
			// before calling initialize.
			Message.Placeholder = ViewModel.PlaceHolder;
			Message.SuggestionSelected += (sender, selectedItem) =>
			{
				string tagValue;
				var tag = selectedItem as ChannelTag;

				if (tag == null)
				{
					var hashTag = selectedItem as HashTag;

					if (hashTag == null)
						return;

					tagValue = hashTag.Value;
				}
				else
				{
					tagValue = tag.Code?.ToLower();
				}

				// Only the last word is replaced. For example, "hi #be" splits into ["hi", "#be"]
				// and becomes "hi " followed by the chosen tag value. Line breaks are joined back
				// as spaces.
				var parts = Message.Editor.Text.Split(' ', '\r', '\n');
				parts[parts.Length - 1] = tagValue;
				Message.Editor.Text = string.Join(" ", parts);
				Message.ViewModel.ClearContext();
			};

			Message.Editor.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Editor));
			Message.Editor.TextColor = Color.Black;

			Message.SuggestionItemDataTemplate = new DataTemplateSelector() { Selector = onSelectTemplate }.Template;
		}

		/// <summary>
		/// ChannelTag items use the channel template, and every other item falls back to the
		/// hashtag template.
		/// </summary>
		private DataTemplate onSelectTemplate(object item)
		{
			if (item is ChannelTag)
			{
				return (DataTemplate)Resources["ChannelTagTemplate"];
			}

			return (DataTemplate)Resources["HashTagTemplate"];
		}

		#endregion

		class AddingHub : IDisposable
		{
			private readonly AddHubViewModel _viewModel;

			public AddingHub(AddHubViewModel viewModel)
			{
				_viewModel = viewModel;
				_viewModel.IsAddingNewHub = true;
			}
			public void Dispose()
			{
				_viewModel.IsAddingNewHub = false;
			}
		}
	}
}
