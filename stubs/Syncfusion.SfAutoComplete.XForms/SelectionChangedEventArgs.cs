// Stand-in: Syncfusion.SfAutoComplete.XForms SelectionChangedEventArgs, raised when an item is picked.
namespace Syncfusion.SfAutoComplete.XForms
{
    using System;

    public class SelectionChangedEventArgs : EventArgs
    {
    }
}
