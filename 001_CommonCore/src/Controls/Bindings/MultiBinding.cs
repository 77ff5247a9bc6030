using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Common.Core.Controls.Bindings
{
    /// <summary>
    /// Collects Bindings and a Converter in code, then gives them as one binding for SetBinding
    /// (a Xamarin.Forms.MultiBinding: the converter combines the current values of all bindings).
    /// </summary>
    public class MultiBinding
    {
        public IList<Binding> Bindings { get; } = new List<Binding>();

        public IMultiValueConverter Converter { get; set; }

        /// <summary>
        /// The binding to set on <paramref name="target"/>; the target itself is not needed to
        /// build it.
        /// </summary>
        public BindingBase ProvideValue(object target)
        {
            return new Xamarin.Forms.MultiBinding
            {
                Bindings = Bindings.Cast<BindingBase>().ToList(),
                Converter = Converter
            };
        }
    }
}
