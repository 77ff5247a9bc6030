using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// A plain Button under its own name (the login button); its callers set text, colours and command.
    /// </summary>
    public class CustomButton : Button
    {
    }
}
