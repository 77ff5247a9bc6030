/*
 * Adds settable integer ColumnIndex and RowIndex properties to the HtmlView control.
 */
using Common.Core.Controls;
using Wms.Helpers;

namespace Wms.Controls
{
    public class ExtendedHtmlView : HtmlView
    {
        public int ColumnIndex { get; set; }

        public int RowIndex { get; set; }
    }
}
