/*
 * A BlueButton whose constructor sets the requested height to 60.
 */
using Xamarin.Forms;
using Common.Core.Controls;

namespace Wms.Controls
{
	public class WideBlueButton : BlueButton
    {
        public WideBlueButton() {
            HeightRequest = 60.0;
        }
    }
}
