using Xamarin.Forms;

namespace Wms.ViewModel
{
    /// <summary>
    /// What a checkable list row (a document or a position) offers its row template.
    /// </summary>
    public interface ICheckable
    {
        Command CheckPosition { get; }

        Command CheckAllPositions { get; }

        string CheckImage { get; }

        Command LongPressedCommand { get; }

        string StripHexColor { get; }

        string Description { get; }
    }
}
