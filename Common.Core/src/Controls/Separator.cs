using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// A horizontal line Thickness high in Color that asks for the full width it is offered.
    /// Both stroke types draw one solid line.
    /// </summary>
    public class Separator : BoxView
    {
        public static readonly BindableProperty StrokeTypeProperty =
            BindableProperty.Create(nameof(StrokeType), typeof(StrokeType), typeof(Separator), StrokeType.SingleLine);

        public static readonly BindableProperty ThicknessProperty =
            BindableProperty.Create(nameof(Thickness), typeof(double), typeof(Separator), 1d,
                propertyChanged: (bindable, oldValue, newValue) => ((Separator)bindable).InvalidateMeasure());

        public StrokeType StrokeType
        {
            get { return (StrokeType)GetValue(StrokeTypeProperty); }
            set { SetValue(StrokeTypeProperty, value); }
        }

        public double Thickness
        {
            get { return (double)GetValue(ThicknessProperty); }
            set { SetValue(ThicknessProperty, value); }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var width = double.IsInfinity(widthConstraint) ? 0 : widthConstraint;
            return new SizeRequest(new Size(width, Thickness));
        }
    }
}
