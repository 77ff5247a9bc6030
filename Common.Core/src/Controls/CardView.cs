using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// A white card with rounded corners and a shadow around one child (Content).
    /// </summary>
    public class CardView : Frame
    {
        public CardView()
        {
            Padding = 0;
            CornerRadius = 4;
            HasShadow = true;
            BackgroundColor = Color.White;
            IsClippedToBounds = true;
        }
    }
}
