using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// The thin line under the header part of a card.
    /// </summary>
    public class HeaderDivider : Separator
    {
        public HeaderDivider()
        {
            Thickness = 1;
            Color = Color.FromHex("#E9E9E9");
        }
    }
}
