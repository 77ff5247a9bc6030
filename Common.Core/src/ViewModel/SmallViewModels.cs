/*
 * Declares small view models that only hold bindable state. Each property stores its value and
 * raises PropertyChanged through BaseViewModel's setter when the value changes. They have no
 * commands or logic; pages and other code fill them in.
 */
using System.Collections.ObjectModel;
using Common.Core.Model;
using Common.Core.Tools;
using Xamarin.Forms;

namespace Common.Core.ViewModel
{
    /// <summary>
    /// The welcome screen's texts; each app registers its own.
    /// </summary>
    public class WelcomeViewModel : BaseViewModel
    {
        string _firstLabelText;
        public string FirstLabelText
        {
            get => _firstLabelText;
            set => SetPropertyChanged(ref _firstLabelText, value);
        }

        string _secondLabelText;
        public string SecondLabelText
        {
            get => _secondLabelText;
            set => SetPropertyChanged(ref _secondLabelText, value);
        }

        string _authButtonText;
        public string AuthButtonText
        {
            get => _authButtonText;
            set => SetPropertyChanged(ref _authButtonText, value);
        }
    }

    public class ErrorViewModel : BaseViewModel
    {
        string _errorMessage;
        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetPropertyChanged(ref _errorMessage, value);
        }
    }

    public class ChooseUserViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts with an empty collection, so bindings never see null. Replacing the whole
        /// collection raises a change; edits inside it are reported by the collection itself.
        /// </summary>
        ObservableCollectionFast<User> _allUsers = new ObservableCollectionFast<User>();
        public ObservableCollectionFast<User> AllUsers
        {
            get => _allUsers;
            set => SetPropertyChanged(ref _allUsers, value);
        }

        string _placeholder;
        public string Placeholder
        {
            get => _placeholder;
            set => SetPropertyChanged(ref _placeholder, value);
        }
    }

    /// <summary>
    /// Adds an AvailableUsers collection and a SelectedObjects list to the single-user view model.
    /// </summary>
    public class ChooseUsersViewModel : ChooseUserViewModel
    {
        ObservableCollectionFast<User> _availableUsers = new ObservableCollectionFast<User>();
        public ObservableCollectionFast<User> AvailableUsers
        {
            get => _availableUsers;
            set => SetPropertyChanged(ref _availableUsers, value);
        }

        /// <summary>
        /// Declared with object elements, so it can hold selected items of any type.
        /// </summary>
        ObservableCollection<object> _selectedObjects = new ObservableCollection<object>();
        public ObservableCollection<object> SelectedObjects
        {
            get => _selectedObjects;
            set => SetPropertyChanged(ref _selectedObjects, value);
        }
    }

    public class ImageViewerViewModel : BaseViewModel
    {
        /// <summary>
        /// Image and ImagePath are independent: setting one does not update the other.
        /// </summary>
        ImageSource _image;
        public ImageSource Image
        {
            get => _image;
            set => SetPropertyChanged(ref _image, value);
        }

        string _imagePath;
        public string ImagePath
        {
            get => _imagePath;
            set => SetPropertyChanged(ref _imagePath, value);
        }
    }

    /// <summary>
    /// Adds nothing to BaseViewModel.
    /// </summary>
    public class PdfViewerViewModel : BaseViewModel
    {
    }
}
