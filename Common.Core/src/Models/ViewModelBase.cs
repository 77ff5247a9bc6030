using Common.Core.ViewModel;
using Xamarin.Forms;

namespace Common.Core.Models
{
    /// <summary>
    /// A view model shown as a list row, whose row takes BackgroundColor.
    /// </summary>
    public abstract class ViewModelBase : BaseViewModel
    {
        Color _backgroundColor;
        public Color BackgroundColor
        {
            get => _backgroundColor;
            set => SetPropertyChanged(ref _backgroundColor, value);
        }
    }
}
