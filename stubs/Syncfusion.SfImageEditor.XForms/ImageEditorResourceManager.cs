// Stand-in: Syncfusion.SfImageEditor.XForms ImageEditorResourceManager, where the editor's strings come from.
namespace Syncfusion.SfImageEditor.XForms
{
    using System.Resources;

    public static class ImageEditorResourceManager
    {
        /// <summary>Shared by every image editor.</summary>
        public static ResourceManager Manager { get; set; }
    }
}
