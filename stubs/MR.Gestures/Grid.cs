// Stand-in: MR.Gestures Grid, a gesture-aware Xamarin.Forms Grid (no gesture member of it is used).
namespace MR.Gestures
{
    public class Grid : Xamarin.Forms.Grid
    {
    }
}
