/*
 * Wraps an activity indicator and a text label in a ContentView that stays hidden and idle until
 * IsRunning becomes true. Both properties bind two-way, and each has a static change callback.
 * LoadingText is copied into the label. IsRunning drives both the inner indicator and this view's
 * own visibility, so one flag shows or hides the spinner and its text together.
 */
using Xamarin.Forms;
using Global = Common.Core.Properties.Resources;

namespace Common.Core.Controls {
    public partial class ExtendedActivityIndicator : ContentView {
        public static readonly BindableProperty LoadingTextProperty =
            BindableProperty.Create(nameof(LoadingText), typeof(string), typeof(ActivityIndicator), string.Empty,BindingMode.TwoWay, propertyChanged: loadingTextChanged);

        public string LoadingText {
            get { return (string)GetValue(LoadingTextProperty); }
            set { SetValue(LoadingTextProperty, value); }
        }

        public static readonly BindableProperty IsRunningProperty =
            BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(ActivityIndicator), false, BindingMode.TwoWay, propertyChanged: isRunningChanged);

        public bool IsRunning {
            get { return (bool)GetValue(IsRunningProperty); }
            set { SetValue(IsRunningProperty, value); }
        }

        /// <summary>
        /// Sets the stopped, hidden state here because the default false of IsRunning never
        /// triggers isRunningChanged.
        /// </summary>
        public ExtendedActivityIndicator() {
            InitializeComponent();
            Indicator.IsRunning = false;
            this.IsVisible = false;
        }

        private static void loadingTextChanged(BindableObject bindable, object oldvalue, object newvalue) {
            // The as cast gives null for any other bindable type, and such objects are ignored.
            var obj = bindable as ExtendedActivityIndicator;
            if (obj != null) {
                obj.LoadingTextLabel.Text = newvalue as string;
            }
        }

        private static void isRunningChanged(BindableObject bindable, object oldvalue, object newvalue) {
            var obj = bindable as ExtendedActivityIndicator;
            if (obj == null) {
                return;
            }            
            bool value;
            // A non-bool new value, including null, returns early and leaves the indicator and the
            // visibility as they were.
            if (!(newvalue is bool)) {
                return;
            }
            value = newvalue is bool ? (bool) newvalue : false;
            obj.Indicator.IsRunning = value;
            // Visibility follows the running flag, so stopping the spinner also hides the loading
            // text.
            obj.IsVisible = value;
        }
    }
}
