using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.Core.ViewModel;

namespace Common.Core.Controls
{
    /// <summary>
    /// The suggestion source of a context-help control (ContextHelpEntry, ContextHelpSearchbar,
    /// ContextHelpSearchbarReversed). A subclass says which text asks for suggestions
    /// (SearchCondition), fetches them (GetSuggestionsInner) and gives the text of a chosen one
    /// (GetValue); this base keeps the current list and whether it is shown.
    /// </summary>
    public abstract class ContextHelpViewModelBase : BaseViewModel
    {
        private readonly SuggestionCollection _suggestions = new SuggestionCollection();

        /// <summary>
        /// Number of the latest read; an older read that finishes later is dropped.
        /// </summary>
        private int _readNumber;

        private bool _isSuggestionsVisible;
        private bool _isSuggestionsAlwaysVisible;
        private string _searchString;

        /// <summary>
        /// Raised when IsSuggestionsVisible changes.
        /// </summary>
        public event EventHandler SuggestionsVisibleChanged;

        /// <summary>
        /// The suggestions of the latest read; replaced as a whole on every read.
        /// </summary>
        public ObservableCollection<object> Suggestions => _suggestions;

        /// <summary>
        /// Whether the suggestion list is shown: set after every read (true when it found
        /// something) and cleared by ClearContext.
        /// </summary>
        public bool IsSuggestionsVisible
        {
            get { return _isSuggestionsVisible; }
            set
            {
                if (SetPropertyChanged(ref _isSuggestionsVisible, value))
                {
                    SuggestionsVisibleChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Keeps the list shown even when it is empty or the context is cleared.
        /// </summary>
        public bool IsSuggestionsAlwaysVisible
        {
            get { return _isSuggestionsAlwaysVisible; }
            set
            {
                SetPropertyChanged(ref _isSuggestionsAlwaysVisible, value);
                IsSuggestionsVisible = value || _suggestions.Count > 0;
            }
        }

        /// <summary>
        /// The text of the last search started by a search bar (ContextHelpSearchbar.Search).
        /// </summary>
        public string SearchString
        {
            get { return _searchString; }
            set { SetPropertyChanged(ref _searchString, value); }
        }

        /// <summary>
        /// Run by ContextHelpSearchbar.Search after SearchString is set.
        /// </summary>
        public ICommand SearchCommand { get; set; }

        /// <summary>
        /// The text that stands for a suggestion item.
        /// </summary>
        public abstract string GetValue(object item);

        /// <summary>
        /// Whether the text asks for suggestions at all; by default any non-blank text.
        /// </summary>
        public virtual bool SearchCondition(string text)
        {
            return !string.IsNullOrWhiteSpace(text);
        }

        /// <summary>
        /// Fetches the suggestions for the text; null means none.
        /// </summary>
        public abstract Task<List<object>> GetSuggestionsInner(string text);

        /// <summary>
        /// Reads the suggestions for the text into Suggestions (none when SearchCondition refuses
        /// the text) and shows or hides the list.
        /// </summary>
        public async Task ReReadSuggestions(string text)
        {
            var readNumber = ++_readNumber;
            var found = SearchCondition(text) ? await GetSuggestionsInner(text) : null;
            if (readNumber != _readNumber)
            {
                return;
            }

            showSuggestions(found);
        }

        /// <summary>
        /// Empties the list and hides it, also dropping any read still under way.
        /// </summary>
        public void ClearContext()
        {
            _readNumber++;
            showSuggestions(null);
        }

        private void showSuggestions(IEnumerable<object> items)
        {
            _suggestions.ReplaceAll(items);
            IsSuggestionsVisible = IsSuggestionsAlwaysVisible || _suggestions.Count > 0;
        }
    }
}
