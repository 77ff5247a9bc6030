// Stand-in: Syncfusion.SfAutoComplete.XForms SfAutoComplete, a text box that suggests items of a data source.
namespace Syncfusion.SfAutoComplete.XForms
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Xamarin.Forms;

    /// <summary>
    /// The typed <see cref="Text"/> filters <see cref="DataSource"/> into <see cref="Suggestions"/>
    /// (the display text contains it, ignoring case); <see cref="Select"/> picks one, as a finger on a
    /// suggestion does, and raises <see cref="SelectionChanged"/>.
    /// </summary>
    public class SfAutoComplete : View
    {
        public static readonly BindableProperty DataSourceProperty =
            BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfAutoComplete));

        public static readonly BindableProperty DisplayMemberPathProperty =
            BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(SfAutoComplete));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfAutoComplete));

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SfAutoComplete), string.Empty,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if (!string.IsNullOrEmpty((string)newValue))
                    {
                        ((SfAutoComplete)bindable).IsDropDownOpen = true;
                    }
                });

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfAutoComplete), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var autoComplete = (SfAutoComplete)bindable;
                    autoComplete.SelectedIndex = autoComplete.IndexInDataSource(newValue);
                });

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfAutoComplete), -1);

        public static readonly BindableProperty IsDropDownOpenProperty =
            BindableProperty.Create(nameof(IsDropDownOpen), typeof(bool), typeof(SfAutoComplete), false);

        public static readonly BindableProperty WatermarkProperty =
            BindableProperty.Create(nameof(Watermark), typeof(string), typeof(SfAutoComplete));

        public static readonly BindableProperty WatermarkColorProperty =
            BindableProperty.Create(nameof(WatermarkColor), typeof(Color), typeof(SfAutoComplete), Color.Default);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfAutoComplete), Color.Default);

        public static readonly BindableProperty TextSizeProperty =
            BindableProperty.Create(nameof(TextSize), typeof(double), typeof(SfAutoComplete), 14d);

        public static readonly BindableProperty FontAttributesProperty =
            BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(SfAutoComplete), FontAttributes.None);

        public static readonly BindableProperty DropDownItemHeightProperty =
            BindableProperty.Create(nameof(DropDownItemHeight), typeof(double), typeof(SfAutoComplete), 40d);

        public static readonly BindableProperty AutoCompleteModeProperty =
            BindableProperty.Create(nameof(AutoCompleteMode), typeof(AutoCompleteMode), typeof(SfAutoComplete), AutoCompleteMode.SuggestAppend);

        /// <summary>
        /// The default here is Contains, and the Suggestions list below does not read this value;
        /// Syncfusion's SfAutoComplete defaults to StartsWith and filters by the chosen mode.
        /// </summary>
        public static readonly BindableProperty SuggestionModeProperty =
            BindableProperty.Create(nameof(SuggestionMode), typeof(SuggestionMode), typeof(SfAutoComplete), SuggestionMode.Contains);

        public static readonly BindableProperty SuggestionBoxPlacementProperty =
            BindableProperty.Create(nameof(SuggestionBoxPlacement), typeof(SuggestionBoxPlacement), typeof(SfAutoComplete), SuggestionBoxPlacement.Bottom);

        public static readonly BindableProperty MultiSelectModeProperty =
            BindableProperty.Create(nameof(MultiSelectMode), typeof(MultiSelectMode), typeof(SfAutoComplete), MultiSelectMode.None);

        public static readonly BindableProperty TokensWrapModeProperty =
            BindableProperty.Create(nameof(TokensWrapMode), typeof(TokensWrapMode), typeof(SfAutoComplete), TokensWrapMode.Wrap);

        public static readonly BindableProperty IsSelectedItemsVisibleInDropDownProperty =
            BindableProperty.Create(nameof(IsSelectedItemsVisibleInDropDown), typeof(bool), typeof(SfAutoComplete), true);

        public static readonly BindableProperty ShowSuggestionsOnFocusProperty =
            BindableProperty.Create(nameof(ShowSuggestionsOnFocus), typeof(bool), typeof(SfAutoComplete), false);

        public static readonly BindableProperty ShowBorderProperty =
            BindableProperty.Create(nameof(ShowBorder), typeof(bool), typeof(SfAutoComplete), true);

        public static readonly BindableProperty ShowClearButtonProperty =
            BindableProperty.Create(nameof(ShowClearButton), typeof(bool), typeof(SfAutoComplete), true);

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable DataSource
        {
            get { return (IEnumerable)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        /// <summary>The item property shown and matched; the item's ToString() when unset.</summary>
        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>The typed text; typing something opens the drop-down.</summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>The picked item, or in Token mode an ObservableCollection&lt;object&gt; of the picked items.</summary>
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>The position of <see cref="SelectedItem"/> in <see cref="DataSource"/>, -1 when none.</summary>
        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public Color WatermarkColor
        {
            get { return (Color)GetValue(WatermarkColorProperty); }
            set { SetValue(WatermarkColorProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public double TextSize
        {
            get { return (double)GetValue(TextSizeProperty); }
            set { SetValue(TextSizeProperty, value); }
        }

        public FontAttributes FontAttributes
        {
            get { return (FontAttributes)GetValue(FontAttributesProperty); }
            set { SetValue(FontAttributesProperty, value); }
        }

        public double DropDownItemHeight
        {
            get { return (double)GetValue(DropDownItemHeightProperty); }
            set { SetValue(DropDownItemHeightProperty, value); }
        }

        public AutoCompleteMode AutoCompleteMode
        {
            get { return (AutoCompleteMode)GetValue(AutoCompleteModeProperty); }
            set { SetValue(AutoCompleteModeProperty, value); }
        }

        public SuggestionMode SuggestionMode
        {
            get { return (SuggestionMode)GetValue(SuggestionModeProperty); }
            set { SetValue(SuggestionModeProperty, value); }
        }

        public SuggestionBoxPlacement SuggestionBoxPlacement
        {
            get { return (SuggestionBoxPlacement)GetValue(SuggestionBoxPlacementProperty); }
            set { SetValue(SuggestionBoxPlacementProperty, value); }
        }

        public MultiSelectMode MultiSelectMode
        {
            get { return (MultiSelectMode)GetValue(MultiSelectModeProperty); }
            set { SetValue(MultiSelectModeProperty, value); }
        }

        public TokensWrapMode TokensWrapMode
        {
            get { return (TokensWrapMode)GetValue(TokensWrapModeProperty); }
            set { SetValue(TokensWrapModeProperty, value); }
        }

        /// <summary>When false, items already picked as tokens are left out of <see cref="Suggestions"/>.</summary>
        public bool IsSelectedItemsVisibleInDropDown
        {
            get { return (bool)GetValue(IsSelectedItemsVisibleInDropDownProperty); }
            set { SetValue(IsSelectedItemsVisibleInDropDownProperty, value); }
        }

        public bool ShowSuggestionsOnFocus
        {
            get { return (bool)GetValue(ShowSuggestionsOnFocusProperty); }
            set { SetValue(ShowSuggestionsOnFocusProperty, value); }
        }

        public bool ShowBorder
        {
            get { return (bool)GetValue(ShowBorderProperty); }
            set { SetValue(ShowBorderProperty, value); }
        }

        public bool ShowClearButton
        {
            get { return (bool)GetValue(ShowClearButtonProperty); }
            set { SetValue(ShowClearButtonProperty, value); }
        }

        /// <summary>The items of <see cref="DataSource"/> whose display text contains <see cref="Text"/> (all when it is empty).</summary>
        public IList<object> Suggestions
        {
            get
            {
                var text = Text ?? string.Empty;
                var tokens = MultiSelectMode == MultiSelectMode.Token && !IsSelectedItemsVisibleInDropDown
                    ? SelectedItem as IList
                    : null;
                // Filtering is always a case-insensitive "contains" match on DisplayText, whatever
                // SuggestionMode is set to. AutoCompleteMode is never read, so nothing is appended
                // to Text. The Syncfusion control instead filters by its SuggestionMode and
                // completes text according to its AutoCompleteMode.
                return (DataSource ?? new object[0]).Cast<object>()
                    .Where(item => DisplayText(item).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    .Where(item => tokens == null || !tokens.Contains(item))
                    .ToList();
            }
        }

        /// <summary>The text an item is shown and matched by: its <see cref="DisplayMemberPath"/> property.</summary>
        public string DisplayText(object item)
        {
            if (item == null)
            {
                return string.Empty;
            }

            var property = string.IsNullOrEmpty(DisplayMemberPath) ? null : item.GetType().GetProperty(DisplayMemberPath);
            return (property != null ? property.GetValue(item) : item)?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// A finger picks a suggestion: sets <see cref="SelectedItem"/> (in Token mode adds it to the token
        /// collection and clears the text), closes the drop-down and raises <see cref="SelectionChanged"/>.
        /// </summary>
        public void Select(object item)
        {
            if (MultiSelectMode == MultiSelectMode.Token)
            {
                if (SelectedItem is ObservableCollection<object> tokens)
                {
                    tokens.Add(item);
                }
                else
                {
                    SelectedItem = new ObservableCollection<object> { item };
                }

                Text = string.Empty;
            }
            else
            {
                SelectedItem = item;
                Text = DisplayText(item);
            }

            IsDropDownOpen = false;
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
        }

        int IndexInDataSource(object item)
        {
            var index = 0;
            foreach (var candidate in DataSource ?? new object[0])
            {
                if (Equals(candidate, item))
                {
                    return index;
                }

                index++;
            }

            return -1;
        }
    }
}
