using System.Collections;
using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// A StackLayout that repeats ItemTemplate (a template whose root is a View, not a Cell) for
    /// every item of ItemsSource and follows changes of an observable source. It does not scroll
    /// by itself; Orientation and Padding are the StackLayout's.
    /// </summary>
    public class NonScrollableListView : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(NonScrollableListView), null,
                propertyChanged: (bindable, oldValue, newValue) => BindableLayout.SetItemsSource((BindableObject)bindable, (IEnumerable)newValue));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(NonScrollableListView), null,
                propertyChanged: (bindable, oldValue, newValue) => BindableLayout.SetItemTemplate((BindableObject)bindable, (DataTemplate)newValue));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }
    }
}
