// Stand-in: Syncfusion.SfAutoComplete.XForms option enums (the members the XAML names).
namespace Syncfusion.SfAutoComplete.XForms
{
    public enum AutoCompleteMode
    {
        SuggestAppend,
    }

    /// <summary>How typed text matches an item's display text.</summary>
    public enum SuggestionMode
    {
        Contains,
    }

    public enum SuggestionBoxPlacement
    {
        Top,
        Bottom,
    }

    /// <summary>None selects one item; Token keeps several as tokens in an ObservableCollection&lt;object&gt;.</summary>
    public enum MultiSelectMode
    {
        None,
        Token,
    }

    public enum TokensWrapMode
    {
        Wrap,
    }
}
