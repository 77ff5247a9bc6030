/*
 * A BoxView with a bindable double CornerRadius that defaults to 0 and binds one-way; the class
 * only stores the value and has no change callback of its own.
 */
namespace Common.Core.Controls
{
  using Xamarin.Forms;

  public class CircleCorner : BoxView
  {

    #region vars

    public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create("CornerRadius", typeof(double), typeof(CircleCorner), (double)0, BindingMode.OneWay);

    #endregion


    #region ctor

    public CircleCorner() : base() { }

    #endregion


    #region public prop

    /// <summary>
    /// Corner Radius
    /// </summary>
    public double CornerRadius
    {
      get => (double)GetValue(CornerRadiusProperty);
      set => SetValue(CornerRadiusProperty, value);
    }

    #endregion
  }
}
