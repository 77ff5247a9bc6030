/*
 * Builds a fixed page with the long connection-error text and a Done button that pops the modal
 * stack. It reads no details from the failure, so every failure shows the same text.
 */
using Xamarin.Forms;

namespace Common.Core.View
{
    /// <summary>
    /// Shown modally when a web-service call has failed; its button closes it.
    /// </summary>
    public class ExceptionPage : ContentPage
    {
        public ExceptionPage()
        {
            var close = new Button { Text = Properties.Resources.Done };
            close.Clicked += async (sender, args) => await Navigation.PopModalAsync();
            Content = new StackLayout
            {
                Padding = 20,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Label { Text = Properties.Resources.ConnectionErrorLongText, HorizontalTextAlignment = TextAlignment.Center },
                    close
                }
            };
        }
    }
}
