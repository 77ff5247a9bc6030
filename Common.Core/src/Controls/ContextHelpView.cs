using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// Common part of the context-help controls: a text input plus a list of suggestions that
    /// ViewModel reads for the typed text. The list shows AvailableSuggestions with
    /// SuggestionItemDataTemplate (a template of ViewCells); a tapped row raises SuggestionSelected
    /// with its item. ContextHelpEnabled switches the suggestions off.
    /// </summary>
    public abstract class ContextHelpView : ContentView
    {
        public static readonly BindableProperty ViewModelProperty =
            BindableProperty.Create(nameof(ViewModel), typeof(ContextHelpViewModelBase), typeof(ContextHelpView), null,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((ContextHelpView)bindable).onViewModelChanged((ContextHelpViewModelBase)oldValue, (ContextHelpViewModelBase)newValue));

        public static readonly BindableProperty SuggestionItemDataTemplateProperty =
            BindableProperty.Create(nameof(SuggestionItemDataTemplate), typeof(DataTemplate), typeof(ContextHelpView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ContextHelpView)bindable)._list.ItemTemplate = (DataTemplate)newValue);

        public static readonly BindableProperty ContextHelpEnabledProperty =
            BindableProperty.Create(nameof(ContextHelpEnabled), typeof(bool), typeof(ContextHelpView), true,
                propertyChanged: (bindable, oldValue, newValue) => ((ContextHelpView)bindable).onContextHelpEnabledChanged((bool)newValue));

        /// <summary>
        /// Height given to one suggestion row when the list is sized to its rows.
        /// </summary>
        private const double RowHeight = 50;

        /// <summary>
        /// At most this many rows are shown at once; the list scrolls for more.
        /// </summary>
        private const int MaxVisibleRows = 5;

        private readonly SuggestionCollection _availableSuggestions = new SuggestionCollection();
        private readonly ListView _list;

        protected ContextHelpView()
        {
            _list = new ListView
            {
                HasUnevenRows = true,
                IsVisible = false,
                ItemsSource = _availableSuggestions,
                BackgroundColor = Color.White
            };
            _list.ItemTapped += (sender, args) =>
            {
                _list.SelectedItem = null;
                if (args.Item != null)
                {
                    OnSuggestionSelected(args.Item);
                }
            };
        }

        /// <summary>
        /// Raised with the suggestion item the user tapped.
        /// </summary>
        public event EventHandler<object> SuggestionSelected;

        public ContextHelpViewModelBase ViewModel
        {
            get { return (ContextHelpViewModelBase)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        public DataTemplate SuggestionItemDataTemplate
        {
            get { return (DataTemplate)GetValue(SuggestionItemDataTemplateProperty); }
            set { SetValue(SuggestionItemDataTemplateProperty, value); }
        }

        public bool ContextHelpEnabled
        {
            get { return (bool)GetValue(ContextHelpEnabledProperty); }
            set { SetValue(ContextHelpEnabledProperty, value); }
        }

        /// <summary>
        /// The suggestions now listed; replaced as a whole after every read.
        /// </summary>
        public ObservableCollection<object> AvailableSuggestions => _availableSuggestions;

        /// <summary>
        /// Lays out the input and the suggestion list, the list above the input when
        /// <paramref name="listAbove"/> (an input at the bottom of a screen).
        /// </summary>
        protected void Build(Xamarin.Forms.View input, bool listAbove)
        {
            var stack = new StackLayout { Spacing = 0 };
            if (listAbove)
            {
                stack.Children.Add(_list);
                stack.Children.Add(input);
            }
            else
            {
                stack.Children.Add(input);
                stack.Children.Add(_list);
            }

            Content = stack;
        }

        /// <summary>
        /// Asks ViewModel for the suggestions of the text, unless context help is off.
        /// </summary>
        protected async void ReadSuggestions(string text)
        {
            var viewModel = ViewModel;
            if (!ContextHelpEnabled || viewModel == null)
            {
                return;
            }

            await viewModel.ReReadSuggestions(text ?? string.Empty);
        }

        protected virtual void OnSuggestionSelected(object item)
        {
            SuggestionSelected?.Invoke(this, item);
        }

        private void onViewModelChanged(ContextHelpViewModelBase oldViewModel, ContextHelpViewModelBase newViewModel)
        {
            if (oldViewModel != null)
            {
                oldViewModel.Suggestions.CollectionChanged -= onSuggestionsChanged;
                oldViewModel.SuggestionsVisibleChanged -= onSuggestionsVisibleChanged;
            }

            if (newViewModel != null)
            {
                newViewModel.Suggestions.CollectionChanged += onSuggestionsChanged;
                newViewModel.SuggestionsVisibleChanged += onSuggestionsVisibleChanged;
            }

            showSuggestions();
        }

        private void onContextHelpEnabledChanged(bool enabled)
        {
            if (!enabled)
            {
                ViewModel?.ClearContext();
            }

            showSuggestions();
        }

        private void onSuggestionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            showSuggestions();
        }

        private void onSuggestionsVisibleChanged(object sender, EventArgs e)
        {
            updateList();
        }

        private void showSuggestions()
        {
            var viewModel = ViewModel;
            _availableSuggestions.ReplaceAll(ContextHelpEnabled && viewModel != null ? viewModel.Suggestions : null);
            updateList();
        }

        private void updateList()
        {
            var viewModel = ViewModel;
            _list.IsVisible = ContextHelpEnabled && viewModel != null && viewModel.IsSuggestionsVisible;
            if (viewModel != null && viewModel.IsSuggestionsAlwaysVisible)
            {
                // A list that always shows fills the space the control is given.
                _list.HeightRequest = -1;
                _list.VerticalOptions = LayoutOptions.FillAndExpand;
            }
            else
            {
                _list.HeightRequest = Math.Min(_availableSuggestions.Count, MaxVisibleRows) * RowHeight;
                _list.VerticalOptions = LayoutOptions.Start;
            }
        }
    }
}
