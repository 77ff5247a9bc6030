/*
 * Shows a nullable date as an icon plus a label, and raises OnClick when the view's tap handler
 * runs. Value binds two-way, and its change callback restyles the view. A missing date gets gray
 * "not specified" text. Any other date is formatted with DateToStringShort and gets an error icon
 * when it is already earlier than now.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Global = Common.Core.Properties.Resources;
using Common.Core.Converters;

namespace Common.Core.Controls {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateTimeView : Grid {

        public static BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(DateTime?), typeof(DateTimeView),
            null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldVal, newVal) => {
                // The callback does not run for the default null, so until Value is first set the
                // view looks as InitializeComponent built it.
                var item = (DateTimeView)bindable;
                // Both null and DateTime.MinValue count as no date, so a default(DateTime) coming
                // from a non-nullable source also shows as unspecified.
                if (newVal == null || (DateTime)newVal == DateTime.MinValue) {                    
                    item.dateImage.Source = "date_choose.png";
                    item.dateLabel.Text = Global.NotSpecifiedM;
                    item.dateLabel.TextColor = Color.Gray;
                } else {
                    // Compared with the local clock only when Value changes. For example,
                    // yesterday's date gets the error icon, while a future date keeps the normal
                    // icon even after it passes.
                    item.dateImage.Source = DateTime.Compare((DateTime)newVal, DateTime.Now) < 0
                        ? "date_error.png"
                        : "date.png";
                    item.dateLabel.Text = (string)new DateToStringShort().Convert(newVal, null, null, null);
                    item.dateLabel.TextColor = Color.Black;
                }
            }
        );

        public DateTime? Value {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event EventHandler<EventArgs> OnClick;

        public DateTimeView() {
            InitializeComponent();
        }
        
        /// <summary>
        /// Sends this view as the sender with a new EventArgs, not the tap's own arguments.
        /// </summary>
        private void onChooseDateTapped(object sender, EventArgs e) => OnClick?.Invoke(this, new EventArgs());
    }
}
