// Stand-in: FFImageLoading.Transformations CircleTransformation, which crops an image to a circle.
namespace FFImageLoading.Transformations
{
    using FFImageLoading.Forms;

    public class CircleTransformation : ITransformation
    {
    }
}
