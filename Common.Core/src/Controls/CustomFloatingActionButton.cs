using System;
using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// A round button that floats over a list (the scroll-to-start/end button of the Wms lists).
    /// Its icon is Button.Image, set from a file name; the corners follow the size it is given.
    /// </summary>
    public class CustomFloatingActionButton : Button
    {
        public CustomFloatingActionButton()
        {
            BackgroundColor = Color.FromHex("#2196F3");
            BorderWidth = 0;
            SizeChanged += (sender, args) =>
            {
                if (Width > 0 && Height > 0)
                {
                    CornerRadius = (int)(Math.Min(Width, Height) / 2);
                }
            };
        }
    }
}
