using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// Shows the Content of the first of its Conditions whose State equals State (compared as
    /// text, so an enum value matches its name), and nothing when none does.
    /// </summary>
    [ContentProperty(nameof(Conditions))]
    public class StateContainer : ContentView
    {
        public static readonly BindableProperty StateProperty =
            BindableProperty.Create(nameof(State), typeof(object), typeof(StateContainer), null,
                propertyChanged: (bindable, oldValue, newValue) => ((StateContainer)bindable).showState());

        public StateContainer()
        {
            Conditions.CollectionChanged += (sender, args) => showState();
        }

        public object State
        {
            get { return GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        public ObservableCollection<StateCondition> Conditions { get; } = new ObservableCollection<StateCondition>();

        private void showState()
        {
            var state = State?.ToString();
            var condition = state == null ? null : Conditions.FirstOrDefault(c => c.State?.ToString() == state);
            var content = condition?.Content;
            if (Content != content)
            {
                Content = content;
            }
        }
    }
}
