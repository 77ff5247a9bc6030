using Common.Core.Controls;
using Xamarin.Forms;

namespace Belralio.Controls
{
    /// <summary>
    /// A multi-line editor with suggestions listed below it; every text change asks ViewModel for
    /// the suggestions of the text.
    /// </summary>
    public class ContextHelpEditor : ContextHelpView
    {
        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(ContextHelpEditor), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ContextHelpEditor)bindable).Editor.Placeholder = (string)newValue);

        public ContextHelpEditor()
        {
            Editor = new Editor { AutoSize = EditorAutoSizeOption.TextChanges };
            Editor.TextChanged += (sender, args) => ReadSuggestions(args.NewTextValue);
            Build(Editor, false);
        }

        /// <summary>
        /// The text input.
        /// </summary>
        public Editor Editor { get; }

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }
    }
}
