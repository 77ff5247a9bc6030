using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// A lookup field: an Entry whose typed text lists suggestions below it. Choosing one sets
    /// SelectedItem and shows the text its suggestion row shows; typing clears SelectedItem again, so
    /// SelectedItem is set only while the text comes from the list. A text set by the page (a stored
    /// value, a scan) is looked up and counts as chosen when a suggestion's value (ViewModel.GetValue)
    /// is that text. The other properties carry the field's description for the page that reads the form.
    /// </summary>
    public class ContextHelpEntry : ContextHelpView
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ContextHelpEntry), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((ContextHelpEntry)bindable).onTextSet((string)newValue));

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ContextHelpEntry), null, BindingMode.TwoWay);

        private int _length;

        /// <summary>
        /// Set while the text is changed without asking for suggestions.
        /// </summary>
        private bool _silent;

        public ContextHelpEntry()
        {
            Entry = new Entry();
            Entry.TextChanged += onEntryTextChanged;
            Entry.Focused += onEntryFocused;
            Build(Entry, false);
        }

        /// <summary>
        /// Raised, with this control as sender, whenever the text changes.
        /// </summary>
        public event EventHandler<TextChangedEventArgs> TextChanged;

        /// <summary>
        /// The text input.
        /// </summary>
        public Entry Entry { get; }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// The chosen suggestion, or null while the text is typed rather than chosen.
        /// </summary>
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Code of the field this control edits.
        /// </summary>
        public string ControlName { get; set; }

        /// <summary>
        /// Caption of the field, for messages about it.
        /// </summary>
        public string Caption { get; set; }

        public bool IsRequired { get; set; }

        public object DefaultValue { get; set; }

        /// <summary>
        /// Selects the whole text when the entry gets the focus.
        /// </summary>
        public bool IsAutoTextSelectionEnabled { get; set; }

        /// <summary>
        /// Maximum text length; 0 or less means no limit.
        /// </summary>
        public int Length
        {
            get { return _length; }
            set
            {
                _length = value;
                Entry.MaxLength = value > 0 ? value : int.MaxValue;
            }
        }

        /// <summary>
        /// Shows the text without asking for suggestions and closes any open list; SelectedItem is
        /// kept.
        /// </summary>
        public void SetTextWithoutSuggestions(string text)
        {
            _silent = true;
            try
            {
                Entry.Text = text;
            }
            finally
            {
                _silent = false;
            }

            ViewModel?.ClearContext();
        }

        /// <summary>
        /// Moves the focus into the entry.
        /// </summary>
        public new bool Focus()
        {
            return Entry.Focus();
        }

        protected override void OnSuggestionSelected(object item)
        {
            SelectedItem = item;
            SetTextWithoutSuggestions(textOf(item));
            Entry.Unfocus();
            base.OnSuggestionSelected(item);
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == IsEnabledProperty.PropertyName)
            {
                Entry.IsEnabled = IsEnabled;
            }
        }

        /// <summary>
        /// The text the item's suggestion row shows (the first label of SuggestionItemDataTemplate),
        /// else ViewModel.GetValue.
        /// </summary>
        private string textOf(object item)
        {
            var view = (SuggestionItemDataTemplate?.CreateContent() as ViewCell)?.View;
            if (view != null)
            {
                view.BindingContext = item;
            }

            var label = view as Label ?? view?.LogicalChildren.OfType<Label>().FirstOrDefault();
            return label?.Text ?? ViewModel?.GetValue(item);
        }

        /// <summary>
        /// A text set by the page rather than typed (the entry echoes typing back into Text): shown
        /// without suggestions, then chosen if a suggestion's value is that text, else listed as if typed.
        /// </summary>
        private async void onTextSet(string text)
        {
            if (Entry.Text == text)
            {
                return;
            }

            SelectedItem = null;
            SetTextWithoutSuggestions(text);
            var viewModel = ViewModel;
            if (viewModel == null || string.IsNullOrEmpty(text) || !ContextHelpEnabled)
            {
                return;
            }

            await viewModel.ReReadSuggestions(text);
            var chosen = viewModel.Suggestions.FirstOrDefault(item => viewModel.GetValue(item) == text);
            if (chosen != null && Entry.Text == text)
            {
                OnSuggestionSelected(chosen);
            }
        }

        private void onEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_silent)
            {
                SelectedItem = null;
            }

            Text = e.NewTextValue;
            TextChanged?.Invoke(this, e);

            if (!_silent)
            {
                ReadSuggestions(e.NewTextValue);
            }
        }

        private void onEntryFocused(object sender, FocusEventArgs e)
        {
            var text = Entry.Text;
            if (IsAutoTextSelectionEnabled && !string.IsNullOrEmpty(text))
            {
                Entry.CursorPosition = 0;
                Entry.SelectionLength = text.Length;
            }
        }
    }
}
