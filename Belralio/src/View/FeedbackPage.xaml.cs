/*
 * Fills a picker with appeal types from the view model; the send button passes the picked index
 * and message text to the view model, clears the text and shows a toast.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Belralio.Resources;
using Acr.UserDialogs;

namespace Belralio.View
{
	public partial class FeedbackPage : FeedbackPageXaml
	{
		#region Constructors
		public FeedbackPage()
		{
			InitializeComponent();

			SendButton.Clicked += (sender, arguments) =>
			{
				ViewModel.Send(MessageTypesPicker.SelectedIndex, MessageText.Text);
				MessageText.Text = string.Empty;
				UserDialogs.Instance.Toast($"{BelralioResources.Message} {BelralioResources.IsSent}");
			};

			// Not awaited, so the constructor returns and sets the title before the picker is
			// filled.
			loadAppeals();

			Title = $"{BelralioResources.Send} {BelralioResources.MessageLowerCase}";
		}
		#endregion

		#region Methods
		private async void loadAppeals()
		{
			var appealList = await ViewModel.LoadAppeals();

			foreach (var appeal in appealList)
				MessageTypesPicker.Items.Add(appeal);

			MessageTypesPicker.SelectedIndex = 0;
		}
		#endregion
	}

	public class FeedbackPageXaml : BelralioContentPageBase<ViewModel.FeedbackViewModel>
	{
	}
}
