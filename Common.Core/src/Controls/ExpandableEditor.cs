using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// A multi-line Editor that grows with its text.
    /// </summary>
    public class ExpandableEditor : Editor
    {
        public ExpandableEditor()
        {
            AutoSize = EditorAutoSizeOption.TextChanges;
        }
    }
}
