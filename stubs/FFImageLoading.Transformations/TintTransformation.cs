// Stand-in: FFImageLoading.Transformations TintTransformation, which tints an image with a colour.
namespace FFImageLoading.Transformations
{
    using FFImageLoading.Forms;

    public class TintTransformation : ITransformation
    {
        /// <summary>Paint every opaque pixel with the colour instead of blending.</summary>
        public bool EnableSolidColor { get; set; }

        /// <summary>The tint colour, e.g. "#000000".</summary>
        public string HexColor { get; set; }
    }
}
