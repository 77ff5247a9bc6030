using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// A search field with suggestions listed below it. The return key or Search(text) starts a
    /// search: the text goes to ViewModel.SearchString, the list closes and ViewModel.SearchCommand
    /// runs. A page may switch context help off while results load; it comes back on when the
    /// user returns to the field.
    /// </summary>
    public class ContextHelpSearchbar : ContextHelpView
    {
        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(ContextHelpSearchbar), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ContextHelpSearchbar)bindable).Editor.Placeholder = (string)newValue);

        /// <summary>
        /// Set while the text is changed without asking for suggestions.
        /// </summary>
        private bool _silent;

        public ContextHelpSearchbar()
        {
            Editor = new Entry { ReturnType = ReturnType.Search };
            Editor.TextChanged += (sender, args) =>
            {
                if (!_silent)
                {
                    ReadSuggestions(args.NewTextValue);
                }
            };
            Editor.Completed += (sender, args) => Search(Editor.Text);
            Editor.Focused += (sender, args) => ContextHelpEnabled = true;
            Build(Editor, false);
        }

        /// <summary>
        /// The text input.
        /// </summary>
        public Entry Editor { get; }

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        /// <summary>
        /// Shows the text and searches for it through ViewModel.SearchCommand.
        /// </summary>
        public void Search(string text)
        {
            _silent = true;
            try
            {
                Editor.Text = text;
            }
            finally
            {
                _silent = false;
            }

            Editor.Unfocus();
            var viewModel = ViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.SearchString = text;
            viewModel.ClearContext();
            if (viewModel.SearchCommand != null && viewModel.SearchCommand.CanExecute(null))
            {
                viewModel.SearchCommand.Execute(null);
            }
        }
    }
}
