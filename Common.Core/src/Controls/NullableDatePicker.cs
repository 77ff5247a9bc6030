/*
 * Lets a DatePicker carry no date. Setting NullableDate runs showValue, which blanks Format for
 * null and writes Date under the _showing flag. Any other Date change, such as the user's pick, is
 * copied back into NullableDate, which binds two-way by default.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// A DatePicker that can hold no date. NullableDate is the value: null shows an empty field and
    /// keeps Date at DateTime.MinValue; a date the user picks becomes NullableDate.
    /// </summary>
    public class NullableDatePicker : DatePicker
    {
        public static readonly BindableProperty NullableDateProperty =
            BindableProperty.Create(nameof(NullableDate), typeof(DateTime?), typeof(NullableDatePicker), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((NullableDatePicker)bindable).showValue());

        /// <summary>
        /// Captured at construction so showValue can restore it when a date comes back.
        /// </summary>
        private readonly string _format;
        private bool _showing;

        public NullableDatePicker()
        {
            _format = Format;
            // Lets the DateTime.MinValue written for null stay within the allowed range.
            MinimumDate = DateTime.MinValue;
            showValue();
        }

        public DateTime? NullableDate
        {
            get { return (DateTime?)GetValue(NullableDateProperty); }
            set { SetValue(NullableDateProperty, value); }
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Skipped while showValue runs, since otherwise a null value would come straight back
            // as DateTime.MinValue.
            if (propertyName == DateProperty.PropertyName && !_showing)
            {
                NullableDate = Date;
            }
        }

        private void showValue()
        {
            _showing = true;
            var value = NullableDate;
            Format = value.HasValue ? _format : " ";
            Date = value ?? DateTime.MinValue;
            _showing = false;
        }
    }
}
