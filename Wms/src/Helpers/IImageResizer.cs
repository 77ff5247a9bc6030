/*
 * Contract to resize the image at a path to a width and height, returning a bool result.
 */
namespace Wms.Helpers
{
    public interface IImageResizer
    {
        bool ResizeImage(string path, float width, float height);
    }
}
