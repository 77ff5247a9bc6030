using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// A TimePicker that can hold no time. NullableTime is the value: null shows an empty field and
    /// keeps Time at zero; a time the user picks becomes NullableTime.
    /// </summary>
    public class NullableTimePicker : TimePicker
    {
        public static readonly BindableProperty NullableTimeProperty =
            BindableProperty.Create(nameof(NullableTime), typeof(TimeSpan?), typeof(NullableTimePicker), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((NullableTimePicker)bindable).showValue());

        private readonly string _format;
        private bool _showing;

        public NullableTimePicker()
        {
            _format = Format;
            showValue();
        }

        public TimeSpan? NullableTime
        {
            get { return (TimeSpan?)GetValue(NullableTimeProperty); }
            set { SetValue(NullableTimeProperty, value); }
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == TimeProperty.PropertyName && !_showing)
            {
                NullableTime = Time;
            }
        }

        private void showValue()
        {
            _showing = true;
            var value = NullableTime;
            Format = value.HasValue ? _format : " ";
            Time = value ?? TimeSpan.Zero;
            _showing = false;
        }
    }
}
