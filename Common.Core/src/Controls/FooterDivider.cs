using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// The line that closes a card at its bottom.
    /// </summary>
    public class FooterDivider : Separator
    {
        public FooterDivider()
        {
            Thickness = 1;
            Color = Color.FromHex("#D3D6DB");
        }
    }
}
