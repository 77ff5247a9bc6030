using System.Collections.Generic;
using Xamarin.Forms;

namespace Common.Core.Controls.Bindings
{
    /// <summary>
    /// Collects bindings that may be added over time and turns them into one Xamarin.Forms
    /// MultiBinding when the target property is bound:
    /// <c>view.SetBinding(property, multiBinding.ProvideValue(view))</c>.
    /// </summary>
    public class MultiBinding
    {
        public IList<BindingBase> Bindings { get; } = new List<BindingBase>();

        public IMultiValueConverter Converter { get; set; }

        /// <summary>
        /// A one-way binding over a copy of the current Bindings, for the given target.
        /// </summary>
        public BindingBase ProvideValue(BindableObject target)
        {
            return new Xamarin.Forms.MultiBinding
            {
                Bindings = new List<BindingBase>(Bindings),
                Converter = Converter,
                Mode = BindingMode.OneWay
            };
        }
    }
}
