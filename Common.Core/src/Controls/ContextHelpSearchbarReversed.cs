using System;
using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// A message input at the bottom of a screen with its suggestions listed above it. Choosing a
    /// suggestion only raises SuggestionSelected; the page decides what it does to the text.
    /// </summary>
    public class ContextHelpSearchbarReversed : ContextHelpView
    {
        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(ContextHelpSearchbarReversed), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ContextHelpSearchbarReversed)bindable).TextEntry.Placeholder = (string)newValue);

        public static readonly BindableProperty KeyboardProperty =
            BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(ContextHelpSearchbarReversed), Keyboard.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((ContextHelpSearchbarReversed)bindable).TextEntry.Keyboard = (Keyboard)newValue);

        public ContextHelpSearchbarReversed()
        {
            TextEntry = new Entry();
            TextEntry.TextChanged += (sender, args) => ReadSuggestions(args.NewTextValue);
            TextEntry.Focused += (sender, args) => Focused?.Invoke(this, args);
            Build(TextEntry, true);
        }

        /// <summary>
        /// Raised when the text input gets the focus.
        /// </summary>
        public new event EventHandler<FocusEventArgs> Focused;

        /// <summary>
        /// The text input.
        /// </summary>
        public Entry TextEntry { get; }

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        public Keyboard Keyboard
        {
            get { return (Keyboard)GetValue(KeyboardProperty); }
            set { SetValue(KeyboardProperty, value); }
        }
    }
}
