// Stand-in: MR.Gestures StackLayout, a Xamarin.Forms StackLayout that reports tap and long-press gestures.
namespace MR.Gestures
{
    using System;
    using System.Windows.Input;
    using Xamarin.Forms;

    /// <summary>
    /// Lays out like Xamarin.Forms.StackLayout. A tap reaches it through <see cref="RaiseTapping"/> (or, on the
    /// device, its Tapping handlers and TappingCommand); a long press through <see cref="RaiseLongPressed"/>.
    /// </summary>
    public class StackLayout : Xamarin.Forms.StackLayout
    {
        public static readonly BindableProperty TappingCommandProperty =
            BindableProperty.Create(nameof(TappingCommand), typeof(ICommand), typeof(StackLayout));

        public static readonly BindableProperty LongPressedCommandProperty =
            BindableProperty.Create(nameof(LongPressedCommand), typeof(ICommand), typeof(StackLayout));

        public event EventHandler<TapEventArgs> Tapping;

        public ICommand TappingCommand
        {
            get { return (ICommand)GetValue(TappingCommandProperty); }
            set { SetValue(TappingCommandProperty, value); }
        }

        public ICommand LongPressedCommand
        {
            get { return (ICommand)GetValue(LongPressedCommandProperty); }
            set { SetValue(LongPressedCommandProperty, value); }
        }

        /// <summary>A finger taps the layout: raises Tapping, then runs TappingCommand with the event args.</summary>
        public void RaiseTapping()
        {
            var args = new TapEventArgs();
            Tapping?.Invoke(this, args);
            Execute(TappingCommand, args);
        }

        /// <summary>A finger presses the layout long: runs LongPressedCommand.</summary>
        public void RaiseLongPressed()
        {
            Execute(LongPressedCommand, null);
        }

        static void Execute(ICommand command, object parameter)
        {
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
