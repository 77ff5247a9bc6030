using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// One case of a StateContainer: the view (Content) shown while the container's State equals
    /// State. XAML gives State as text ("NoData"), which matches an enum value of the same name.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class StateCondition
    {
        public object State { get; set; }

        public Xamarin.Forms.View Content { get; set; }
    }
}
