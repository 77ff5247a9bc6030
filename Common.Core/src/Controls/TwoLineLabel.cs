using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// A Label that shows at most two lines and ends longer text with an ellipsis.
    /// </summary>
    public class TwoLineLabel : Label
    {
        public TwoLineLabel()
        {
            MaxLines = 2;
            LineBreakMode = LineBreakMode.TailTruncation;
        }
    }
}
