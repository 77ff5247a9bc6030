// Stand-in: FFImageLoading's image transformation contract, the item type of CachedImage.Transformations.
namespace FFImageLoading.Forms
{
    /// <summary>A transformation applied to a loaded image (see FFImageLoading.Transformations).</summary>
    public interface ITransformation
    {
    }
}
