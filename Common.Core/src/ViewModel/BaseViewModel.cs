/*
 * Supplies the change notification all view models use. SetPropertyChanged stores a value and
 * raises PropertyChanged with the caller's property name only when the value differs. Busy and
 * Refreshing set a flag when created and clear it on Dispose, so they can wrap work in a using
 * block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Common.Core.ViewModel
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        string _title;
        public string Title
        {
            get => _title;
            set => SetPropertyChanged(ref _title, value);
        }

        bool _isBusy;
        public virtual bool IsBusy
        {
            get => _isBusy;
            set
            {
                SetPropertyChanged(ref _isBusy, value);
                // IsNotBusy is computed, so it is announced by hand every time IsBusy is set, even
                // when IsBusy did not change.
                SetPropertyChanged(nameof(IsNotBusy));
            }
        }

        public bool IsNotBusy => !IsBusy;

        bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetPropertyChanged(ref _isRefreshing, value);
        }

        protected bool SetPropertyChanged<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Uses default equality, which for reference types is the type's own Equals; an equal
            // value raises nothing and returns false.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            SetPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so a setter needs no string.
        /// </summary>
        protected void SetPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Holds the view model busy while alive.
    /// </summary>
    public class Busy : IDisposable
    {
        readonly BaseViewModel _viewModel;

        public Busy(BaseViewModel viewModel)
        {
            _viewModel = viewModel;
            // Busy objects are not counted: the first Dispose clears IsBusy even while another
            // Busy is still alive.
            _viewModel.IsBusy = true;
        }

        public void Dispose() => _viewModel.IsBusy = false;
    }

    /// <summary>
    /// Holds the view model refreshing while alive.
    /// </summary>
    public class Refreshing : IDisposable
    {
        readonly BaseViewModel _viewModel;

        public Refreshing(BaseViewModel viewModel)
        {
            _viewModel = viewModel;
            _viewModel.IsRefreshing = true;
        }

        public void Dispose() => _viewModel.IsRefreshing = false;
    }

    public interface ISubscriber
    {
        void UnsubscribeFromMessages();
    }
}
