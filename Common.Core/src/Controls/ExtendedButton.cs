using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// A Button whose callers use the image (Button.Image, set from a file name), font, border and
    /// command members; it adds nothing of its own.
    /// </summary>
    public class ExtendedButton : Button
    {
    }
}
