/*
 * Builds one tappable row of the channel list: a round 50x50 icon spanning both rows on the left,
 * with the channel name above a detail line on the right. The icon, both labels and the grid share
 * one command that calls the supplied tapAction with this row and its view model, so the owner can
 * relabel the rows. The detail line starts as the current-channel text when the model's code
 * matches the current channel setting, and can later be replaced only through Detail.
 */
using System;
using Common.Core;
using Belralio.Factory;
using Belralio.Model;
using Belralio.Resources;
using Belralio.ViewModel;
using Xamarin.Forms;

namespace Belralio.View
{
    public class UserChannelView : ContentView
    {
        
        private readonly Label _detailLabel;
        /// <summary>
        /// Write-only; the owner uses it to clear this row's label or to mark the row as current.
        /// </summary>
        public string Detail
        {
			set { _detailLabel.Text = value; }
        }

        public UserChannelView( UserChannelViewModel userChannelCopy, Action<UserChannelView, UserChannelViewModel> tapAction)
        {

            // The Auto column fits the icon and the Star column takes the remaining width; the
            // Auto row holds the name and the Star row holds the detail.
            var grid = new Grid {ColumnSpacing = 10, Padding = new Thickness(10, 10, 5, 0)};

            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Star});
            grid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            grid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Star});

            // The same local image is shown both while loading and when the icon URL fails.
            var cachedImage = new FFImageLoading.Forms.CachedImage
            {
                Source = userChannelCopy.IconUrl,
                WidthRequest = 50,
                HeightRequest = 50,
                LoadingPlaceholder = "user_photo.png",
                ErrorPlaceholder = "user_photo.png"
            };
            cachedImage.Transformations.Add(new FFImageLoading.Transformations.CircleTransformation());
			var nameLabel = new Label() { Text = userChannelCopy.Name , TextColor = Color.FromHex("#FFFFFF")};

			// The match is checked only once, at construction; later changes arrive through
			// Detail.
			_detailLabel = new Label()
			{
				Text = Settings.CurrentChannel.Code == userChannelCopy.Code ? string.Format("{0} {1}", BelralioResources.Current, BelralioResources.ChannelLowerCase) : string.Empty,
				TextColor = Color.FromHex("#FFFFFF")
			};

            grid.Children.Add(cachedImage, 0, 0);
            Xamarin.Forms.Grid.SetRowSpan(cachedImage, 2);
            grid.Children.Add(nameLabel, 1, 0);
            grid.Children.Add(_detailLabel, 1, 1);

            // The command captures this row and its model, so the callback always receives the
            // exact row that was tapped.
            var changeChannelCommand = new Command(() => { tapAction(this, userChannelCopy); });

            // Each child and the grid get their own recognizer sharing the command, so a tap on
            // the icon, either label or the grid runs the same action.
            cachedImage.GestureRecognizers.Add(new TapGestureRecognizer { Command = changeChannelCommand });
            nameLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = changeChannelCommand });
            _detailLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = changeChannelCommand });
            grid.GestureRecognizers.Add(new TapGestureRecognizer { Command = changeChannelCommand });

            Content = grid;
        }
    }
}
