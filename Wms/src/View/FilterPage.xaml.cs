using System;
using System.Collections.Generic;
using System.Linq;
using Wms.ViewModel;
using Wms.Resources;
using Wms.Model;
using Xamarin.Forms;
using Common.Core.Tools;
using Common.Core.ViewModel;
using Common.Core.Converters.MultiValue;
using Common.Core.Controls.Bindings;
using System.Threading.Tasks;
using Common.Core;
using Wms.Controls;
using Common.Core.Controls;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Application = Xamarin.Forms.Application;
using MultiBinding = Common.Core.Controls.Bindings.MultiBinding;
using ViewCell = Xamarin.Forms.ViewCell;

namespace Wms.View
{
	/// <summary>
	/// Страница фильтра
	/// </summary>
	public partial class FilterPage : FilterPageXaml
	{
	    /// <summary>
	    /// Соответствие типа сравнения его произношению
	    /// </summary>
	    private static readonly Dictionary<ComparisonType, string> _comparisonDisplayName
	        = new Dictionary<ComparisonType, string>
	        {
	            { ComparisonType.NoComparison, WmsResources.NoComparison },
	            { ComparisonType.More, WmsResources.More },
	            { ComparisonType.Less, WmsResources.Less },
	            { ComparisonType.Equally, WmsResources.Equally },
	            { ComparisonType.NotEqual, WmsResources.NotEqual },
	            { ComparisonType.Between, WmsResources.Between },
	            { ComparisonType.Contains, WmsResources.Contains }
            };

        /// <summary>
        /// Конструктор класса
        /// </summary>
        public FilterPage(FilterViewModel filterViewModel, Action afterApplyFilter, ProcessPositionsTypeViewModel processPositionsTypeViewModel = null, ProcessesViewModel processesViewModel = null) : base(filterViewModel)
	    {
	        // InitializeComponent has to run before setFields, because setFields fills ItemsGrid
	        // and binds LoadingIndicator, and both come from the XAML part of the page.
	        InitializeComponent();
            // setFields reads fields and starting values from the filterViewModel argument, while
            // the helpers it calls (initializeSearchBarValue, getContextHelpEntry) and
            // actualizeFilters read the page's ViewModel property instead.
            setFields(filterViewModel);

            var applyItem = new ToolbarItem()
            {
                Text = WmsResources.Apply,
                Icon = "accept_white.png"
            };
            
            // The order matters: the grid is first read into a new AdditionalFilter, then that
            // dictionary is handed on, then the callback runs, and only then is the page popped.
            applyItem.Clicked += (sender, args) =>
            {
                // With applyFilter set to true, ViewModel.AdditionalFilter is replaced by a
                // freshly built dictionary, so the assignments below pass on that new object
                // rather than the one the page started with.
                actualizeFilters(ItemsGrid, true);
                // At most one target receives the filter: when both optional view models are
                // given, processPositionsTypeViewModel gets it and processesViewModel is left
                // unchanged.
                if (processPositionsTypeViewModel != null)
                {
                    processPositionsTypeViewModel.AdditionalFilter = ViewModel.AdditionalFilter;
                }
                else if (processesViewModel != null)
                {
                    processesViewModel.AdditionalFilter = ViewModel.AdditionalFilter;
                }
                // The callback is optional; it runs after the filter has been copied out, so it
                // already sees the new AdditionalFilter on either target.
                afterApplyFilter?.Invoke();
                Navigation.SmartPop(true);
            };

            // Apply is the only path that writes the edited values back; leaving the page any
            // other way never calls actualizeFilters, and the grid contents are dropped.
            ToolbarItems.Add(applyItem);
        }

        /// <summary>
        /// Перемещать страницу, когда клавиатура открыта
        /// </summary>
        protected override void OnAppearing()
        {
            // The soft-input mode is set on the application, not on this page, so it stays in
            // effect for other pages until OnDisappearing switches it back to Pan.
            Common.Core.ApplicationBase.Current.On<Xamarin.Forms.PlatformConfiguration.Android>()
                .UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
            base.OnAppearing();
        }

        /// <summary>
        /// Добавить фильтры
        /// </summary>
        private void setFields(FilterViewModel filterViewModel)
	    {
	        // With no filter fields, the method returns before adding any rows and before binding
	        // LoadingIndicator, so the indicator keeps whatever binding the XAML gives it.
	        if (!filterViewModel.FilterFields.Any())
	        {
	            return;
	        }
	        
            // loadingMultiBinding collects the IsBusy of every search entry's view model created
            // in the loop, and the page ViewModel's IsBusy last, all passed through
            // MultiBoolOrConverter.
            var booleanConverter = new MultiBoolOrConverter();
	        var loadingMultiBinding = new MultiBinding {Converter = booleanConverter};

	        // rowCount is the first grid row of the next field and, after the loop, the number of
	        // RowDefinitions to create; each field adds three rows, a date field four and a switch
	        // field two.
	        var rowCount = 0;
	        foreach (var filterField in filterViewModel.FilterFields.Values)
	        {
	            // The alias, when present, wins over the code; this name is the key into
	            // AdditionalFilter and becomes the Name, ClassId or ControlName of the field's
	            // controls, which is how actualizeFilters maps controls back to entries.
	            var fieldName = !String.IsNullOrEmpty(filterField.FieldAlias) ? filterField.FieldAlias : filterField.FieldCode;
                DataType type;
                // The one-letter Type code picks the control kind; any code not listed falls to
                // Default, which setFields lays out exactly like a text or numeric field.
                switch (filterField.Type)
                {
                    case "N":
                        type = DataType.NumericEntry;
                        break;
                    case "S":
                        type = DataType.TextEntry;
                        break;
                    case "D":
                        type = DataType.DatePicker;
                        break;
                    case "C":
                        type = DataType.Switch;
                        break;
                    case "A":
                        type = DataType.AutoComplete;
                        break;
                    case "E":
                        type = DataType.Expression;
                        break;
                    default:
                        type = DataType.Default;
                        break;
                }

                // This returns the stored parameters or a fresh default; it yields null only when
                // the dictionary already holds null for this name, and such a field gets no
                // controls and no rows.
                var filterValue = getAdditionFilterValue(filterViewModel, fieldName, type);
	            if (filterValue == null)
	            {
	                continue;
	            }

                // Названия столбца
                var nameLabel = new Label
                {
                    Text = filterField.DisplayName,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start
                };
                // The caption row is remembered because a switch field places its toggle on this
                // same row instead of on a value row.
                var nameLabelRow = rowCount;
                ItemsGrid.Children.Add(nameLabel, 0, nameLabelRow);
                Grid.SetColumnSpan(nameLabel, 4);
                var currentRow = rowCount + 1;
                
	            // Each field works on its own copy, so removing options for one data type never
	            // touches the shared static map used by actualizeFilters.
	            var comparisonDisplayName = new Dictionary<ComparisonType, string>(_comparisonDisplayName);
                // Numeric and date fields lose Contains, text fields lose Between, and
                // autocomplete fields keep only NoComparison, Equally and NotEqual; switch,
                // expression and default fields keep all seven options.
                if (type == DataType.NumericEntry ||type == DataType.DatePicker)
                {
                    comparisonDisplayName.Remove(ComparisonType.Contains);
	            }
                else if(type == DataType.TextEntry)
                {
                    comparisonDisplayName.Remove(ComparisonType.Between);
                }
                else if (type == DataType.AutoComplete)
                {
                    comparisonDisplayName.Remove(ComparisonType.More);
                    comparisonDisplayName.Remove(ComparisonType.Less);
                    comparisonDisplayName.Remove(ComparisonType.Between);
                    comparisonDisplayName.Remove(ComparisonType.Contains);
                }

                // If the stored comparison was pruned for this type, for example Between on a text
                // field, TryGetValue leaves comparisonString null and the picker starts with
                // nothing selected.
                comparisonDisplayName.TryGetValue((ComparisonType)filterValue.ComparisonType, out var comparisonString);
                // ClassId carries the field name so actualizeFilters can tie the picker to its
                // AdditionalFilter entry; for switches the picker is hidden but still added, and
                // it is still read on Apply.
                var comparisonPicker = new Picker
                {
                    Title = WmsResources.TypeOfComparison,
                    ClassId = fieldName,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ItemsSource = comparisonDisplayName.Values.ToList(),
                    SelectedItem = comparisonString,
                    IsVisible = type != DataType.Switch
                };
                
                // The handler is attached after SelectedItem was set in the initializer, so
                // building the page does not fire it; the starting visibility comes instead from
                // isFirstViewVisible and isTwoViewVisible below.
                comparisonPicker.SelectedIndexChanged += (sender, arguments) =>
                {
                    string selectedValue = comparisonPicker.SelectedItem.ToString();
                    // The picker shows display names, so the comparison is found by a reverse
                    // lookup through CompareEx; if no name matches, FirstOrDefault yields the
                    // default value of ComparisonType.
                    ComparisonType tupe = comparisonDisplayName.FirstOrDefault(val => val.Value.CompareEx(selectedValue)).Key;
                    
                    // The field's value controls were added right after its picker, so they sit at
                    // fixed offsets above this index; the offsets used below depend on the add
                    // order in setFields.
                    var index = ItemsGrid.Children.IndexOf((Xamarin.Forms.View) sender);

                    switch (tupe)
                    {
                        // NoComparison hides every value control of the field, including the clear
                        // buttons, for each layout.
                        case ComparisonType.NoComparison:
                            // The six offsets hold when both time pickers exist. With
                            // FieldDateFormat.Date each row has one control fewer, so the four
                            // controls are index + 1 to index + 4.
                            if (type == DataType.DatePicker)
                            {
                                // Прячем первый DatePicker, TimePicker и кнопку
                                ItemsGrid.Children[index + 1].IsVisible = false;
                                ItemsGrid.Children[index + 2].IsVisible = false;
                                ItemsGrid.Children[index + 3].IsVisible = false;
                                // Прячем второй DatePicker, TimePicker и кнопку
                                ItemsGrid.Children[index + 4].IsVisible = false;
                                // With FieldDateFormat.Date the field has only four value
                                // controls, so index + 5 would already be the next field's caption
                                // label; that is why these two offsets are guarded.
                                if (filterField.DateTimeFormat != FieldDateFormat.Date)
                                {
                                    ItemsGrid.Children[index + 5].IsVisible = false;
                                    ItemsGrid.Children[index + 6].IsVisible = false;
                                }
                            }
                            else if (type == DataType.AutoComplete)
                            {
                                // Прячем дополнительный Picker
                                ItemsGrid.Children[index + 1].IsVisible = false;
                                // Прячем кнопку
                                ItemsGrid.Children[index + 2].IsVisible = false;
                            }
                            else
                            {
                                // Прячем оба Entry, Label и кнопку
                                ItemsGrid.Children[index + 1].IsVisible = false;
                                ItemsGrid.Children[index + 2].IsVisible = false;
                                ItemsGrid.Children[index + 3].IsVisible = false;
                                ItemsGrid.Children[index + 4].IsVisible = false;
                            }
                            break;
                        // Between is not offered for autocomplete fields, so only the date and
                        // entry layouts are handled here; switch pickers are hidden and never
                        // raise this event from the user.
                        case ComparisonType.Between:
                            if (type == DataType.DatePicker)
                            {
                                // Показываем первый DatePicker, TimePicker и кнопку
                                ItemsGrid.Children[index + 1].IsVisible = true;
                                ItemsGrid.Children[index + 2].IsVisible = true;
                                ItemsGrid.Children[index + 3].IsVisible = true;
                                // Показываем второй DatePicker, TimePicker и кнопку
                                ItemsGrid.Children[index + 4].IsVisible = true;
                                if (filterField.DateTimeFormat != FieldDateFormat.Date)
                                {
                                    ItemsGrid.Children[index + 5].IsVisible = true;
                                    ItemsGrid.Children[index + 6].IsVisible = true;
                                }
                            }
                            else
                            {
                                // Показываем оба Entry, Label и кнопку
                                ItemsGrid.Children[index + 1].IsVisible = true;
                                ItemsGrid.Children[index + 2].IsVisible = true;
                                ItemsGrid.Children[index + 3].IsVisible = true;
                                ItemsGrid.Children[index + 4].IsVisible = true;
                                // The first entry shrinks to column 0 so the dash and second
                                // entry, in columns 1 and 2, can be seen.
                                Grid.SetColumnSpan(ItemsGrid.Children[index + 1], 1);
                            }
                            break;
                        // Every single-value comparison (More, Less, Equally, NotEqual, Contains)
                        // shows only the first bound.
                        default:
                            if (type == DataType.AutoComplete)
                            {
                                // Показываем дополнительный Picker
                                ItemsGrid.Children[index + 1].IsVisible = true;
                                // Показываем кнопку
                                ItemsGrid.Children[index + 2].IsVisible = true;
                            }
                            else if (type == DataType.DatePicker)
                            {
                                // Показываем первый DatePicker, TimePicker и кнопку
                                ItemsGrid.Children[index + 1].IsVisible = true;
                                ItemsGrid.Children[index + 2].IsVisible = true;
                                // Without time pickers index + 3 is already the second DatePicker.
                                ItemsGrid.Children[index + 3].IsVisible = filterField.DateTimeFormat != FieldDateFormat.Date;
                                // Прячем второй DatePicker, TimePicker и кнопку
                                ItemsGrid.Children[index + 4].IsVisible = false;
                                if (filterField.DateTimeFormat != FieldDateFormat.Date)
                                {
                                    ItemsGrid.Children[index + 5].IsVisible = false;
                                    ItemsGrid.Children[index + 6].IsVisible = false;
                                }
                            }
                            else
                            {
                                // Показываем первый Entry
                                ItemsGrid.Children[index + 1].IsVisible = true;
                                // Прячем Label и второй Entry, показываем кнопку
                                ItemsGrid.Children[index + 2].IsVisible = false;
                                ItemsGrid.Children[index + 3].IsVisible = false;
                                ItemsGrid.Children[index + 4].IsVisible = true;
                                // Column span 3 lets the lone first entry cover the columns of the
                                // hidden dash and second entry, undoing the narrowing done for
                                // Between.
                                Grid.SetColumnSpan(ItemsGrid.Children[index + 1], 3);
                            }
                            break;
                    }

                    // IsRefreshing is raised after every comparison change, whichever branch ran.
                    ViewModel.IsRefreshing = true;
                };

                // The comparison picker sits on the row directly below the caption and spans all
                // four columns.
                ItemsGrid.Children.Add(comparisonPicker, 0, currentRow);
                Grid.SetColumnSpan(comparisonPicker, 4);
                currentRow++;
                
                // A second bound appears only for Between, and the first bound appears for every
                // comparison except NoComparison.
                var isTwoViewVisible = filterValue.ComparisonType == (int) ComparisonType.Between;
                var isFirstViewVisible = filterValue.ComparisonType != (int) ComparisonType.NoComparison;

                if (type == DataType.NumericEntry || type == DataType.TextEntry
                                               || type == DataType.Expression
                                               || type == DataType.Default)
                {
                    // Both entries are always created, even if hidden, so every entry-type field
                    // has the same four controls after its picker and the fixed offsets hold.
                    var firstValueEntry = getCustomContentField(fieldName, filterValue.FirstValue, type, filterField, isFirstViewVisible);
                    var secondValueEntry = getCustomContentField(fieldName, filterValue.SecondValue, type, filterField, isTwoViewVisible);
                    
                    var dashLabel = getDashLabel(isTwoViewVisible);

                    var fieldRow = currentRow;
                    // Children order for these fields is first entry, dash, second entry, clear
                    // button, in columns 0 to 3 of one row.
                    ItemsGrid.Children.Add(firstValueEntry, 0, fieldRow);
                    
                    if (!isTwoViewVisible)
                    {
                        // Without a second bound, the first entry takes columns 0 to 2, matching
                        // what the comparison handler sets for single-value comparisons.
                        Grid.SetColumnSpan(firstValueEntry, 3);
                    }

                    ItemsGrid.Children.Add(dashLabel, 1, fieldRow);
                    ItemsGrid.Children.Add(secondValueEntry, 2, fieldRow);

                    // One clear button serves both entries and follows the first value's
                    // visibility.
                    var clearButton = createClearButton(filterField, type, isFirstViewVisible);
                    ItemsGrid.Children.Add(clearButton, 3, fieldRow);
                }
                else if (type == DataType.DatePicker)
                {
                    // Children order for date fields is first date, optional first time, first
                    // clear, second date, optional second time, second clear; the clear button and
                    // actualizeFilters count on this order.
                    var firstDatePicker = getCustomDatePicker(fieldName, filterValue.FirstValue, filterField, type, isFirstViewVisible);
                    ItemsGrid.Children.Add(firstDatePicker, 0, currentRow);

                    // Time pickers are added only when the format is not Date, and each spans
                    // columns 1 and 2 next to its date picker.
                    if (filterField.DateTimeFormat != FieldDateFormat.Date)
                    {
                        var firstTimePicker = getCustomTimePicker(fieldName, filterValue.FirstValue, filterField, type, isFirstViewVisible);
                        ItemsGrid.Children.Add(firstTimePicker, 1, currentRow);
                        Grid.SetColumnSpan(firstTimePicker, 2);
                    }

                    var clearButtonFirst = createClearButton(filterField, type, isFirstViewVisible);
                    ItemsGrid.Children.Add(clearButtonFirst, 3, currentRow);

                    // The upper bound of a date range takes its own row below the lower bound.
                    currentRow++;

                    var secondDatePicker = getCustomDatePicker(fieldName, filterValue.SecondValue, filterField, type, isTwoViewVisible);
                    ItemsGrid.Children.Add(secondDatePicker, 0, currentRow);
                    if (filterField.DateTimeFormat != FieldDateFormat.Date)
                    {
                        var secondTimePicker = getCustomTimePicker(fieldName, filterValue.SecondValue, filterField, type, isTwoViewVisible);
                        ItemsGrid.Children.Add(secondTimePicker, 1, currentRow);
                        Grid.SetColumnSpan(secondTimePicker, 2);
                    }

                    var clearButtonSecond = createClearButton(filterField, type, isTwoViewVisible);
                    ItemsGrid.Children.Add(clearButtonSecond, 3, currentRow);
                    // This extra row, together with the += 3 below, makes a date field take four
                    // rows; for example, a field starting at row 0 uses rows 0 to 3 and the next
                    // caption goes on row 4.
                    rowCount++;
                }
                else if (type == DataType.AutoComplete)
                {
	                var searchbar = getContextHelpEntry(fieldName, filterField, isFirstViewVisible);

                    // The stored Code and Name are put back into the entry before any handlers are
                    // attached, so restoring them does not run searchbarTextChanged.
                    initializeSearchBarValue(searchbar, fieldName);

                    // When suggestions arrive, the handler waits 0.3 seconds and then scrolls
                    // ItemScrollView so the entry is at the top, leaving room for the list below
                    // it; an emptied list does not scroll.
                    searchbar.AvailableSuggestions.CollectionChanged += async (sender, args) =>
                    {
                        if (searchbar.AvailableSuggestions.Any())
                        {
                            await Task.Delay(TimeSpan.FromSeconds(0.3));
                            await ItemScrollView.ScrollToAsync(searchbar.Entry, ScrollToPosition.Start, true);
                        }
                    };
                    // Each search entry's own view model feeds the loading indicator, so a lookup
                    // in progress shows the spinner as well.
                    loadingMultiBinding.Bindings.Add(new Binding(nameof(searchbar.ViewModel.IsBusy)) { Source = searchbar.ViewModel });
                    // Every text change is copied back onto the entry through
                    // searchbarTextChanged.
                    searchbar.TextChanged += searchbarTextChanged;


                    // The search entry spans columns 0 to 2 with its clear button in column 3, so
                    // its clear button is at its index + 1.
                    ItemsGrid.Children.Add(searchbar, 0, currentRow);
                    Grid.SetColumnSpan(searchbar, 3);

                    var clearButton = createClearButton(filterField, type, isFirstViewVisible);
                    ItemsGrid.Children.Add(clearButton, 3, currentRow);
                }
                else if (type == DataType.Switch)
                {
                    // A stored switch value may be a number or a boolean, so both parses are
                    // tried; "1" turns the switch on through the number, "True" through the
                    // boolean, and "0", "False" or text that fails both parses leave it off.
                    var numericValue = 0.0;
                    var boolValue = false;
                    if (filterValue.FirstValue != null)
                    {
                        double.TryParse(filterValue.FirstValue.ToString(), out numericValue);
                        bool.TryParse(filterValue.FirstValue.ToString(), out boolValue);
                    }

                    var defaultSwitch = new CustomSwitch
                    {
                        Name = fieldName,
                        IsToggled = numericValue > 0 || boolValue,
                        Type = type,
                        IsVisible = true,
                        DefaultValue = filterField.DefaultValue,
                        HorizontalOptions = LayoutOptions.End
                    };

                    // The toggle shares the caption row, in columns 2 and 3, so the field needs no
                    // value row.
                    ItemsGrid.Children.Add(defaultSwitch, 2, nameLabelRow);
                    Grid.SetColumnSpan(defaultSwitch, 2);

                    // Так как переключатель на сравнение никак не влияет, выключаем его
                    rowCount--;
                }

                // Caption, comparison and value rows make three per field; the date branch added
                // one before this and the switch branch took one away, giving four and two.
                rowCount += 3;
	        }
	        
	        // Rows are created once after the loop with Auto height, one for each counted row, so
	        // each row sizes to its tallest visible control.
	        for (int i = 0; i < rowCount; i++)
	        {
	            ItemsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
	        }

	        // The page's own busy flag is the last binding added, and the combined result drives
	        // the indicator's IsRunning.
	        loadingMultiBinding.Bindings.Add(new Binding(nameof(ViewModel.IsBusy)) { Source = ViewModel, Mode = BindingMode.OneWay});
	        LoadingIndicator.SetBinding(ExtendedActivityIndicator.IsRunningProperty,
	            loadingMultiBinding.ProvideValue(LoadingIndicator));
	    }
        
	    /// <summary>
	    /// Создать контроллер поиска
	    /// </summary>
	    /// <param name="fieldName">Имя поля</param>
	    /// <param name="filterField">Поле фильтра</param>
	    /// <param name="isVisible">Видимость элемента</param>
	    private ContextHelpEntry getContextHelpEntry(string fieldName, FilterField filterField, bool isVisible)
	    {
	        // ControlName is the key actualizeFilters reads for this entry, and the lookup view
	        // model gets the page's Item and Process with FieldCode set to the field name, which
	        // is the alias when one exists.
	        return new ContextHelpEntry
	        {
	            ViewModel = new ContextHelpViewModel {Item = ViewModel.Item, Process = ViewModel.Process, IsFilterPage = true, FieldCode = fieldName},
	            ControlName = fieldName,
	            IsAutoTextSelectionEnabled = true,
	            IsEnabled = true,
	            IsVisible = isVisible,
	            DefaultValue = filterField.DefaultValue,
	            Caption = filterField.DisplayName,
	            SuggestionItemDataTemplate = new DataTemplate(() =>
	            {
	                // Each suggestion row binds its label to a property called Name, so suggestion
	                // items need a Name property for text to appear.
	                var cell = new ViewCell();
	                var stackLayout = new StackLayout {Padding = new Thickness(0, 10)};
	                var cellLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))};
	                cellLabel.SetBinding(Label.TextProperty, "Name", BindingMode.OneWay);
	                stackLayout.Children.Add(cellLabel);
	                cell.View = stackLayout;
	                return cell;
	            })
            };
	    }

	    /// <summary>
	    /// Установить первоначальное значение контрола поиска
	    /// </summary>
	    private void initializeSearchBarValue(ContextHelpEntry searchbar, string fieldName)
	    {
	        // The lookup uses the page ViewModel's AdditionalFilter; FirstValue holds the Code and
	        // SecondValue the Name, the same layout actualizeFilters writes back.
	        ViewModel.AdditionalFilter.TryGetValue(fieldName, out var filterParam);
            
	        if (filterParam != null)
	        {
                searchbar.SelectedItem = new AutoCompleteValue()
                {
                    Code = Convert.ToString(filterParam.FirstValue),
                    Name = Convert.ToString(filterParam.SecondValue)
                };

                // The Name is shown when there is one and the Code otherwise; a stored Code of X
                // with a null Name shows X.
                string displayName = filterParam.SecondValue == null ? Convert.ToString(filterParam.FirstValue) : Convert.ToString(filterParam.SecondValue);
                searchbar.SetTextWithoutSuggestions(displayName);
	        }
	        else
	        {
	            // With no stored parameters, the text is cleared and SelectedItem is left unset,
	            // so actualizeFilters skips this entry until a suggestion is picked.
	            searchbar.SetTextWithoutSuggestions("");
	        }

	    }
        /// <summary>
        /// Handles TextChanged by writing the new text into the sender's Text property; senders
        /// that are not ContextHelpEntry are ignored.
        /// </summary>
        private void searchbarTextChanged(object sender, TextChangedEventArgs args)
	    {
	        var searchBar = sender as ContextHelpEntry;
	        if (searchBar == null)
	        {
	            return;
	        }
	        
            searchBar.Text = args.NewTextValue;
        }

        /// <summary>
        /// Получает поле с соответствующим значением
        /// </summary>
        /// <param name="fieldName">Имя поля</param>
        /// <param name="fieldValue">Значения поля</param>
        /// <param name="type">Тип данных поля</param>
        /// <param name="filterField">Заполняемое поле фильтра</param>
        /// <param name="isVisible">Отображать ли элемент</param>
        private Xamarin.Forms.View getCustomContentField(string fieldName, object fieldValue, DataType type, FilterField filterField, bool isVisible)
        {
            // Name is the key actualizeFilters uses; Convert.ToString turns the numeric default 0
            // into "0" and a null value into an empty string.
            var entry = new CustomEntry
            {
                Name = fieldName,
                Text = Convert.ToString(fieldValue),
                IsRequired = false,
                DefaultValue = filterField.DefaultValue,
                Type = type,
                Placeholder = filterField.DisplayName,
                Keyboard = type == DataType.NumericEntry ? Keyboard.Numeric : Keyboard.Text,
                IsVisible = isVisible,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            return entry;
        }
        
        /// <summary>
        /// Дефис разделяющий верхнюю и нижнюю границу
        /// </summary>
        private Label getDashLabel(bool isVisible)
        {
            // The dash sits in column 1 between the two bounds and is visible only for Between.
            return new Label
            {
                Text = "-",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = isVisible
            };
        }
        
        /// <summary>
        /// Получает поле с соответствующим значением
        /// </summary>
        /// <param name="fieldName">Имя поля</param>
        /// <param name="fieldValue">Значения поля</param>
        /// <param name="filterField">Исходное поле, по которому создаётся поле</param>
        /// <param name="type">Тип данных поля</param>
        /// <param name="isVisible">Отображать ли элемент</param>
        private CustomDatePicker getCustomDatePicker(string fieldName, object fieldValue, FilterField filterField, DataType type, bool isVisible)
        {
            // Получаем ширину текущего Flyout элемента (текущая ширина приложения - padding грида - padding его Flyout страницы)
            var currentWidth = Application.Current.MainPage.Width - 48 - 30;
            // DateTime.MinValue is the default getAdditionFilterValue gives date fields, so a
            // field with no stored date opens on the current date and time; any other value goes
            // through a ToString and TryParse round trip, and null or unparsable text gives a null
            // date. The width is worked out as in this example: a main page 400 wide leaves 400 -
            // 48 - 30 = 322, and 60 percent of that is 193.2.
            if(fieldValue is DateTime dateValue && dateValue == DateTime.MinValue)
            {
                // Устанавливаем текущую дату
                fieldValue = DateTime.Now;
            }
            return new CustomDatePicker
            {
                Name = fieldName,
                NullableDate = DateTime.TryParse(fieldValue?.ToString(), out var dateTime) ? dateTime : (DateTime?)null,
                IsRequired = false,
                DefaultValue = filterField.DefaultValue,
                Type = type,
                IsVisible = isVisible,
                IsEnabled = true,
                WidthRequest = currentWidth * 0.6 // Ширина на весь грид занимает 6 частей из 10 возможных
            };
        }

        /// <summary>
        /// Получает поле с соответствующим значением
        /// </summary>
        /// <param name="fieldName">Имя поля</param>
        /// <param name="fieldValue">Значения поля</param>
        /// <param name="filterField">Исходное поле, по которому создаётся поле</param>
        /// <param name="type">Тип данных поля</param>
        /// <param name="isVisible">Отображать ли элемент</param>
        private CustomTimePicker getCustomTimePicker(string fieldName, object fieldValue, FilterField filterField, DataType type, bool isVisible)
        {
            // Получаем ширину текущего Flyout элемента (текущая ширина приложения - padding грида - padding его Flyout страницы)
            var currentWidth = Application.Current.MainPage.Width - 48 - 30;
            // The "Time_" prefix joined to the field name is how actualizeFilters finds the time
            // picker that belongs to a date picker; with the same 322 of usable width, the request
            // is 96.6.
            var timePicker = new CustomTimePicker
            {
                Name = $"Time_{fieldName}",
                IsRequired = false,
                DefaultValue = filterField.DefaultValue,
                Type = type,
                IsVisible = isVisible,
                IsEnabled = true,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = currentWidth * 0.3 // Ширина для TimePicker занимает 3 части из 10
            };
            // Only the time of day of the parsed value is kept; null or unparsable input leaves
            // the time empty.
            timePicker.NullableTime = DateTime.TryParse(fieldValue?.ToString(), out var dateTimeValue) ? dateTimeValue.TimeOfDay : (TimeSpan?)null;
            return timePicker;
        }

        /// <summary>
        /// Кнопка, очищающая поля
        /// </summary>
        /// <param name="filterField">Поле, чье значение надо очистить</param>
        /// <param name="type">Тип данных поля</param>
        /// <param name="isVisible">Отображать ли элемент</param>
        private ExtendedButton createClearButton(FilterField filterField, DataType type, bool isVisible)
	    {
	        var clearButton = new ExtendedButton
	        {
	            Image = "ic_action_discard.png",
	            BackgroundColor = Color.Transparent,
	            HeightRequest = 32,
	            WidthRequest = 32,
                IsVisible = isVisible,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center
	        };

	        // The button does not keep references to its targets; on each click it finds them
	        // relative to its own current position in ItemsGrid.Children.
	        clearButton.Clicked += (sender, args) =>
	        {
	            var button = sender as ExtendedButton;
	            if (button == null)
	            {
	                return;
	            }

	            // The index is taken once, before anything changes; the grid's children are not
	            // added or removed while the page is shown, so neighbour offsets stay valid.
	            var index = ItemsGrid.Children.IndexOf(button);
	            
	            // Clicks are ignored while the page is busy, and the clearing itself runs inside a
	            // Busy scope on ViewModel.
	            if(ViewModel.IsBusy)
	            {
	                return;
	            }
	            using (new Busy(ViewModel))
	            {
	                if (type == DataType.DatePicker)
	                {
	                    // With time pickers, the button's row holds date, time and button, so the
	                    // time picker is at index - 1 and the date picker at index - 2; without
	                    // them the date picker is at index - 1. Each date button clears only the
	                    // bound on its own row.
	                    var dateIndex = index - 1;

	                    if (filterField.DateTimeFormat != FieldDateFormat.Date)
	                    {
	                        var timePicker = ItemsGrid.Children[dateIndex] as CustomTimePicker;
	                        if (timePicker != null)
	                        {
	                            timePicker.NullableTime = null;
	                        }

	                        var datePicker = ItemsGrid.Children[dateIndex - 1] as CustomDatePicker;
	                        if (datePicker != null)
	                        {
	                            datePicker.NullableDate = null;
	                        }
	                    }
	                    else
	                    {
	                        var datePicker = ItemsGrid.Children[dateIndex] as CustomDatePicker;
	                        if (datePicker != null)
	                        {
	                            datePicker.NullableDate = null;
	                        }
	                    }
	                }
	                else if (type == DataType.NumericEntry || type == DataType.TextEntry)
	                {
	                    // Получаем элемент со вторым значением
	                    var secondEntryIndex = index - 1;
	                    // The entry row holds first entry, dash, second entry and button, so the
	                    // second entry is at index - 1 and the first at index - 3, past the dash;
	                    // the comparison picker is not reset.
	                    var secondValueEntry = ItemsGrid.Children[secondEntryIndex] as CustomEntry;
	                    if (secondValueEntry != null)
	                    {
	                        secondValueEntry.Text = string.Empty;
	                    }

	                    // Получаем элемент с первым значением
	                    var firstEntryIndex = secondEntryIndex - 2;
	                    var firstValueEntry = ItemsGrid.Children[firstEntryIndex] as CustomEntry;
	                    if (firstValueEntry != null)
	                    {
	                        firstValueEntry.Text = String.Empty;
	                    }
	                }
                    else if(type == DataType.AutoComplete)
                    {
                        var searchbar = ItemsGrid.Children[index -1] as ContextHelpEntry;
                        if (searchbar == null)
                        {
                            return;
                        }

                        // The selection is replaced with an empty Code rather than set to null, so
                        // on Apply actualizeFilters still writes an empty FirstValue and a null
                        // SecondValue instead of skipping the entry.
                        searchbar.SelectedItem = new AutoCompleteValue {Code = String.Empty};
	                    searchbar.SetTextWithoutSuggestions("");
                    }
                }
            };

            return clearButton;
        }

	    /// <summary>
	    /// Получить значения указанного поля
	    /// </summary>
	    /// <param name="fieldName">Имя поля</param>
	    /// <param name="type">Тип данных поля</param>
	    private FilterParams getAdditionFilterValue(FilterViewModel filterViewModel, string fieldName, DataType type)
	    {
            // When AdditionalFilter is null, the lookup and the default go into a local dictionary
            // that is then dropped, so nothing is stored for the field.
            var filter = filterViewModel.AdditionalFilter ?? new Dictionary<string, FilterParams>();
            
	        // A stored entry is returned as it is, including its comparison type and both values.
	        if (filter.TryGetValue(fieldName, out var filterValue))
	        {
	            return filterValue;
	        }

	        object defaulfFilterValue = null;
	        // Each data type gets a typed default; Expression has no case of its own and gets an
	        // empty string through the default branch.
	        switch (type)
	        {
                case DataType.NumericEntry:
                    defaulfFilterValue = 0;
                    break;
                case DataType.TextEntry:
                    defaulfFilterValue = string.Empty;
                    break;
                case DataType.DatePicker:
                    defaulfFilterValue = DateTime.MinValue;
                    break;
                case DataType.Switch:
                    defaulfFilterValue = false;
                    break;
                case DataType.Default:
                    defaulfFilterValue = string.Empty;
                    break;
                case DataType.AutoComplete:
                    defaulfFilterValue = string.Empty;
                    break;
                default:
                    defaulfFilterValue = string.Empty;
                    break;
	        }

	        // A new entry starts with NoComparison and the same default for both bounds, so its
	        // value controls start hidden.
	        filterValue = new FilterParams
	        {
	            ComparisonType = (int) ComparisonType.NoComparison,
	            FirstValue = defaulfFilterValue,
	            SecondValue = defaulfFilterValue
	        };

	        // Storing the default gives the field a key in the dictionary, so later reads of it by
	        // field name find an entry.
	        filter.Add(fieldName, filterValue);
	        return filterValue;
	    }

        /// <summary>
        /// Обновить данные о фильтре
        /// </summary>
        /// <param name="grid">Таблица с полями</param>
        /// <param name="applyFilter">Применить фильтр</param>
        private void actualizeFilters(Grid grid, bool applyFilter)
	    {
            // The filter is rebuilt into a new dictionary that starts from every current entry, so
            // fields without a control here keep their stored parameters.
            var additionFilter = new Dictionary<string, FilterParams>();

	        // Проходим по каждому элементу, присваивая фильтру новое значение
	        foreach (var element in ViewModel.AdditionalFilter)
	        {
	            additionFilter[element.Key] = element.Value;
	        }

	        // visitedEntries records the names that already got a FirstValue; a later control with
	        // the same name fills SecondValue, which depends on the lower bound coming before the
	        // upper bound in Children.
	        var visitedEntries = new List<string>();
	        foreach (var child in grid.Children)
	        {
                // Pickers are resolved against the full static map, not the pruned per-field copy;
                // every shown name is in the full map, so the lookup finds the same comparison
                // either way.
                var picker = child as Picker;
	            if (picker != null)
	            {
	                var fieldName = picker.ClassId;
                    
                    // Определят тип сравнения по его названию
                    var comparisonType = _comparisonDisplayName.FirstOrDefault(comparison => comparison.Value.CompareEx(Convert.ToString(picker.SelectedItem))).Key;

                    // The indexer requires the field name to already be a key in the copied
                    // dictionary; a missing key would throw KeyNotFoundException.
                    var filterValue = additionFilter[fieldName];
	                filterValue.ComparisonType = (int) comparisonType;
	                additionFilter[fieldName] = filterValue;
	                continue;
	            }

                // Если элемент содержит DatePicker
                var custonDatePicker = child as CustomDatePicker;
	            if (custonDatePicker != null)
	            {
                    string fieldName = string.IsNullOrWhiteSpace(custonDatePicker.Name) ? string.Empty : custonDatePicker.Name;
                    var pickedDate = custonDatePicker.NullableDate;
	                if (pickedDate != null)
	                {
	                    // Получаем выбранное время: the first time picker of this field after this date
	                    // picker is the one in its row.
	                    var specificTime = (grid.Children.Skip(grid.Children.IndexOf(custonDatePicker)).FirstOrDefault(c => c is CustomTimePicker && ((CustomTimePicker) c).Name == $"Time_{fieldName}") as CustomTimePicker)?.NullableTime;
                        // The time of day is added to the picked date; a cleared time adds
                        // nothing, and a cleared date stays null even if the time is set.
                        if(specificTime != null)
	                     pickedDate = pickedDate.Value.Add(specificTime.Value);
	                }

	                // The empty-name check comes after the time lookup, so that lookup runs even
	                // for an unnamed picker, which is then skipped.
	                if (string.IsNullOrWhiteSpace(fieldName))
	                {
	                    continue;
	                }

	                var filterValue = additionFilter[fieldName];
	                // The first date picker of a field always writes FirstValue, even when it is
	                // null after clearing.
	                if (!visitedEntries.Contains(fieldName))
	                {
                        // Сохраняем для фильтрации в БД
	                    filterValue.FirstValue = pickedDate;
	                    visitedEntries.Add(fieldName);
	                }
	                else if (filterValue.ComparisonType == (int) ComparisonType.Between)
	                {
	                    filterValue.SecondValue = pickedDate;
	                }

	                additionFilter[fieldName] = filterValue;
	                continue;
	            }

                // Если элемент содержит CustomEntry
                var customEntry = child as CustomEntry;
	            if (customEntry != null)
	            {
	                // Entry text is stored as a string, even for numeric fields; the second entry
	                // writes SecondValue whatever the comparison, so text left in a hidden second
	                // entry is saved too.
	                var fieldValue = customEntry.Text;
	                var fieldName = customEntry.Name;

	                if (string.IsNullOrWhiteSpace(fieldName))
	                {
	                    continue;
	                }

	                var filterValue = additionFilter[fieldName];
	                if (!visitedEntries.Contains(fieldName))
	                {
	                    filterValue.FirstValue = fieldValue;
	                    visitedEntries.Add(fieldName);
	                }
	                else
	                {
	                    filterValue.SecondValue = fieldValue;
	                }

	                additionFilter[fieldName] = filterValue;
	                continue;
	            }

                // Если элемент содержит CustomSwitch
                var customSwitch = child as CustomSwitch;
                if (customSwitch != null)
                {
                    // A switch writes its toggle state as a bool into FirstValue and leaves
                    // SecondValue untouched.
                    var isToggled = customSwitch.IsToggled;
                    var fieldName = customSwitch.Name;
                    
                    if (string.IsNullOrWhiteSpace(fieldName))
                    {
                        continue;
                    }

                    var filterValue = additionFilter[fieldName];
                    if (!visitedEntries.Contains(fieldName))
                    {
                        filterValue.FirstValue = isToggled;
                        visitedEntries.Add(fieldName);
                    }

                    additionFilter[fieldName] = filterValue;
                    continue;
                }

                var searchBar = child as ContextHelpEntry;
                if (searchBar != null)
                {
                    // A search entry with no selected item is skipped, so its entry keeps the
                    // values copied from the previous filter.
                    var selectedItem = searchBar.SelectedItem as AutoCompleteValue;
                    if (selectedItem == null)
                    {
                        continue;
                    }

                    // Code and Name go into FirstValue and SecondValue, the pair
                    // initializeSearchBarValue reads back when the page is built.
                    var fieldName = searchBar.ControlName;
                    var filterValue = additionFilter[fieldName];
                    if (!visitedEntries.Contains(fieldName))
                    {
                        filterValue.FirstValue = selectedItem.Code;
                        filterValue.SecondValue = selectedItem.Name;
                        visitedEntries.Add(fieldName);
                    }

                    additionFilter[fieldName] = filterValue;
                }
            }
	        
            // With applyFilter false the rebuilt dictionary is not assigned to
            // ViewModel.AdditionalFilter; the constructor's Apply handler is the caller shown
            // here, and it passes true.
            if (applyFilter)
            {
                ViewModel.AdditionalFilter = additionFilter;
            }
        }

        /// <summary>
        /// Перемещать страницу, когда клавиатура открыта
        /// </summary>
        protected override void OnDisappearing()
        {
            // Pan is set back on the application when the page goes away, undoing the Resize mode
            // set in OnAppearing.
            Common.Core.ApplicationBase.Current.On<Xamarin.Forms.PlatformConfiguration.Android>()
                .UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);
            base.OnDisappearing();
        }
	}
}
