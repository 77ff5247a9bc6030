/*
 * Builds an item edit form at runtime in ItemsGrid from the view model's content field
 * definitions. It then reads the controls back into an Item and saves it to the server, to several
 * positions at once, or to the local database when the network is unreachable. setFields creates a
 * caption and controls for each visible field, takes initial values from getContentFieldValue, and
 * wires text filters plus scan and date-clearing buttons that find their controls by index in
 * ItemsGrid.Children. actualizeFields walks those children by control type, applies required-field
 * rules and memorizes flagged values; both the save button and each autocomplete entry's GetItem
 * callback call it. _connectionStatus is set on each save click and gates the required checks, and
 * autocomplete texts deferred by setFields are applied in OnLoaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.Core;
using Common.Core.Controls;
using Common.Core.Controls.Bindings;
using Common.Core.Converters.MultiValue;
using Common.Core.Tools;
using Common.Core.ViewModel;
using Wms.Controls;
using Wms.Helpers;
using Wms.Model;
using Wms.Repository;
using Wms.Resources;
using Wms.Tools;
using Wms.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Application = Xamarin.Forms.Application;
using Device = Xamarin.Forms.Device;
using Grid = Xamarin.Forms.Grid;
using Settings = Wms.Helpers.Settings;
using Messages = Wms.Tools.Messages;
using MultiBinding = Common.Core.Controls.Bindings.MultiBinding;
using ImageButton = Common.Core.Controls.ImageButton;
using DateTimeFormat = Wms.Model.FieldDateFormat;
using ViewCell = Xamarin.Forms.ViewCell;
using Entry = Xamarin.Forms.Entry;

namespace Wms.View
{
    public partial class ItemEditPage
    {
        /// <summary>
        /// Holds the network reachability read at the latest save click. The save handler uses it
        /// to choose between server and local saving, and actualizeFields enforces required fields
        /// only while it is true. Before the first click it is false, so reads made through GetItem
        /// skip the required checks.
        /// </summary>
        private bool _connectionStatus;
        /// <summary>
        /// Autocomplete entries whose text comes from Content rather than AutoCompleteContent.
        /// initializeSearchBarValue queues them during setFields, and OnLoaded assigns the text and
        /// then empties the list.
        /// </summary>
        private List<(ContextHelpEntry item, string text)> _contextHelpEntriesToInitialize = new List<(ContextHelpEntry item, string text)>();
        /// <summary>
        /// Local store that receives the item when a save happens without network.
        /// </summary>
        private readonly ItemLocalDatabaseRepository _itemLocalDatabaseRepository = ItemLocalDatabaseRepository.Instance;

        /// <summary>
        /// Builds the form, then adds a save button unless the page is in View mode. In MultiEdit
        /// mode the edited content is copied into every entry of items and sent with methodCode.
        /// afterSave runs only after a save that succeeded or was stored locally.
        /// </summary>
        public ItemEditPage(ItemViewModel itemViewModel, Action afterSave, List<Item> items = null,  string methodCode = "") : base(itemViewModel)
        {
            InitializeComponent();
            // setFields is async void, so when a default value starts with "=" it awaits a server
            // call, and the grid may finish building after the constructor has returned.
            setFields(itemViewModel);

            // View mode gets no toolbar button, so the page cannot save.
            if (itemViewModel.EditMode == Helpers.Settings.EditMode.View)
            {
                return;
            }

            var saveButton = new ToolbarItem
            {
                Text = ViewModel.EditButtonText,
                Icon = ViewModel.EditIconName
            };

            saveButton.Clicked += async (sender, args) =>
                                           {
                                               // Reachability is read once per click and kept in
                                               // the field, so the required-field checks in
                                               // actualizeFields and the server/local branch below
                                               // see the same value.
                                               _connectionStatus = ApplicationBase.IsNetworkReachable;
                                               // A click that arrives while the view model is busy
                                               // is ignored.
                                               if (ViewModel.IsBusy)
                                               {
                                                   return;
                                               }

                                               // The Busy object is disposed when the block exits,
                                               // including through the early returns below.
                                               using (new Busy(this.ViewModel))
                                               {
                                                   // actualizeFields returns null after it has already
                                                   // shown an error, either for a required field with
                                                   // no value and no default or for autocomplete text
                                                   // not picked from the list.
                                                   var itemToUpdate = actualizeFields(ItemsGrid);

                                                   if (itemToUpdate == null)
                                                   {
                                                       return;
                                                   }

                                                   itemToUpdate.AdditionalKeys = ViewModel.AdditionalKeys;

                                                   if (_connectionStatus)
                                                   {
                                                       SaveRequestResult resultData = new SaveRequestResult();

                                                       // In MultiEdit mode every key of the edited content
                                                       // overwrites the same key in each target item's
                                                       // Content. Because actualizeFields starts from the
                                                       // full ViewModel.Content, unchanged fields are
                                                       // copied as well. If items is null or empty here,
                                                       // neither branch runs, and an empty
                                                       // SaveRequestResult goes to the handler.
                                                       if(items != null && items.Count > 0 && itemViewModel.EditMode == Helpers.Settings.EditMode.MultiEdit)
                                                       {
                                                           foreach (var i in  items)
                                                           {
                                                               foreach (var content in itemToUpdate.Content)
                                                               {
                                                                   i.Content[content.Key] = content.Value;
                                                               }
                                                           }
                                                           resultData = await DocumentRepository.MultiSaveProcessPositions(items, methodCode);
                                                       }
                                                       else if (itemViewModel.EditMode != Helpers.Settings.EditMode.MultiEdit)
                                                       {
                                                           resultData = await DocumentRepository.SaveDocumentPosition(itemToUpdate);
                                                       }
                                                       
                                                       // afterSave and navigation happen only when the
                                                       // result handler reports no error.
                                                       if (!Common.Core.Tools.RequestHandling.RequestHandler.HandleRequestResult(new Common.Core.Tools.RequestHandling.RequestHandlingParameters { RequestResult = resultData, IsAwaitingClosureOnErrorMessage = true }).HasError)
                                                       {
                                                           afterSave?.Invoke();
                                                           var printlabels = resultData.PrintLabels;
                                                           // On UWP, when Settings.PrintType passes CompareEx
                                                           // with "LP" and the server returned labels, the
                                                           // labels are sent through MessagingCenter under
                                                           // ItemPreviousPage and the page is not popped.
                                                           if (Device.RuntimePlatform == "UWP" && Helpers.Settings.PrintType.CompareEx("LP") && printlabels != null && printlabels.Count > 0)
                                                           {
                                                               MessagingCenter.Send(printlabels, Messages.ItemPreviousPage);
                                                           }
                                                           else
                                                           {
                                                               Navigation.SmartPop(true);
                                                           }
                                                       }
                                                   }
                                                   else
                                                   {
                                                       // Offline path: an HTML description is built as bold
                                                       // label/value lines separated by <br> and stored
                                                       // with the item locally.
                                                       var itemDescription = new StringBuilder();
                                                       itemDescription.AppendFormat("<b>{0}</b> {1}<br>", WmsResources.DateOfAddition, itemToUpdate.TimeStamp);
                                                       if (ViewModel.CanScanQr)
                                                       {
                                                           itemDescription.AppendFormat("<b>{0}</b> {1}<br>", "WmsResources.QrCode:", this.ViewModel.QrCode);
                                                       }
                                                       foreach (var item in ViewModel.ContentFields.Values)
                                                       {
                                                           if (item.VisibleInDescription)
                                                           {
                                                               // Same key rule as setFields and actualizeFields:
                                                               // the uppercased alias if present, else the
                                                               // uppercased code.
                                                               var fieldname = !string.IsNullOrEmpty(item.FieldsAlias) ? item.FieldsAlias.ToUpper() : item.Code.ToUpper();
                                                               // A missing key leaves value null, and AppendFormat
                                                               // writes it as empty text.
                                                               itemToUpdate.Content.TryGetValue(fieldname, out object value);
                                                               itemDescription.AppendFormat("<b>{0}</b> {1}<br>", item.DisplayName, value);
                                                           }
                                                       }

                                                       var strTmp = itemDescription.ToString();
                                                       // Removes the trailing "<br>" (4 characters). The
                                                       // date line is always appended, so the string is
                                                       // never shorter than that. For example, "<b>A</b>
                                                       // 1<br>" becomes "<b>A</b> 1".
                                                       var description = strTmp.Substring(0, strTmp.Length - 4);
                                                       itemToUpdate.Description = description;
                                                       _itemLocalDatabaseRepository.UpdateItem(itemToUpdate);
                                                       afterSave?.Invoke();
                                                       Navigation.SmartPop(true);
                                                   }
                                               }

                                           };

            ToolbarItems.Add(saveButton);
        }

        protected override void OnAppearing()
        {
            // Resize mode makes the Android window shrink for the soft keyboard while this page is
            // shown. OnDisappearing switches it back to Pan.
            Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
            base.OnAppearing();
        }

        protected override void OnLoaded()
        {
            // Applies the autocomplete texts queued by initializeSearchBarValue. The list is then
            // replaced, so a later OnLoaded does not apply them again.
            foreach (var tuple in _contextHelpEntriesToInitialize)
            {
                tuple.item.Text = tuple.text;
            }
            _contextHelpEntriesToInitialize = new List<(ContextHelpEntry item, string text)>();

            base.OnLoaded();
        }

        /// <summary>
        /// Stores value in App.MemorizedItemFields for the first content field flagged Remember
        /// whose uppercased Code matches fieldName by CompareEx, keyed by that uppercased code.
        /// setFields reads this store in Add mode, keyed by field name.
        /// </summary>
        private void tryRememberField(string fieldName, object value)
        {
            // If ContentFields is null or no field matches, cf is null and nothing is stored.
            var cf = ViewModel.ContentFields?.Values.Select(f => f).FirstOrDefault(f => f.Remember && f.Code.ToUpper().CompareEx(fieldName));
            if (cf != null)
            {
                App.MemorizedItemFields[cf.Code.ToUpper()] = value;
            }
        }

        /// <summary>
        /// Grid layout: a visible field gets a caption row and a value row in column 0, and scan or
        /// clear buttons go in column 1 of the value row. Switches sit in the caption row and use
        /// one row. Scan and clear handlers find controls through a running index into
        /// ItemsGrid.Children.
        /// </summary>
        private async void setFields(ItemViewModel itemViewModel)
        {
            var contentFields = itemViewModel.ContentFields;
            // With no fields, nothing is built, and the loading indicator binding at the end is
            // never set up.
            if (!contentFields.Any())
            {
                return;
            }

            // If any default value starts with "=", the field definitions are fetched again from
            // the server for the view model's ProcessType and Type, and they replace the local
            // set.
            if (contentFields.Values.ToList().FirstOrDefault(f => !string.IsNullOrEmpty(Convert.ToString(f.DefaultValue)) && Convert.ToString(f.DefaultValue).StartsWith("=")) != null)
            {
                var actualContentFieldsObject = await DocumentRepository.GetActualContentFields(ViewModel.ProcessType, ViewModel.Type);
                // ToDictionary throws on duplicate keys, so two fields that map to the same
                // alias/code key make this fail.
                contentFields = actualContentFieldsObject.ContentFields.ToDictionary(f => string.IsNullOrEmpty(f.FieldsAlias) ? f.Code.ToUpper() : f.FieldsAlias.ToUpper(), f => f);
            }

            // Collects IsBusy from every autocomplete view model and, at the end, from the page
            // view model. MultiBoolOrConverter combines them into the loading indicator's
            // IsRunning.
            var requiredBinding = new MultiBinding { Converter = new MultiBoolOrConverter() };

            // Counts grid rows: 2 per visible field, 1 for a switch. For text, switch and date
            // fields it ends at 2 + 1 + 2 = 5, and that many Auto rows are added after the loop.
            var rowCountForLayoutIteration = 0;
            // Despite its name, this is the index in ItemsGrid.Children of the last child added.
            // It starts at -1, so the first label's increment makes it 0.
            var rowCountForScanning = -1;
            foreach (var contentField in contentFields.Values)
            {
                var fieldName = !string.IsNullOrEmpty(contentField.FieldsAlias) ? contentField.FieldsAlias.ToUpper() : contentField.Code.ToUpper();
                // One-letter type codes map to control kinds. Any other code becomes Default and
                // is edited as text.
                var type = contentField.Type == "N" ? DataType.NumericEntry :
                           contentField.Type == "S" ? DataType.TextEntry :
                           contentField.Type == "D" ? DataType.DatePicker :
                           contentField.Type == "C" ? DataType.Switch :
                           contentField.Type == "A" ? DataType.AutoComplete :
                           contentField.Type == "E" ? DataType.Expression : DataType.Default;
                // Fields hidden on edit get no controls or rows. Their stored values still reach
                // the saved item, because actualizeFields starts from a copy of Content.
                if (!contentField.VisibleOnEdit)
                {
                    continue;
                }

                // Also writes a type default into the view model's Content when the key is
                // missing.
                getContentFieldValue(itemViewModel, fieldName, type, out var value);
                var captionRow = rowCountForLayoutIteration;
#pragma warning disable 618
                var label = new Label
                {
                    Text = contentField.DisplayName,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.Black,
                    BackgroundColor = type == DataType.Switch && contentField.Required && contentField.Enabled ? Color.FromHex("#ffeaea") : Color.Transparent
                };
#pragma warning restore 618
                ItemsGrid.Children.Add(label, 0, captionRow);

                rowCountForScanning++;

                var defaultValue = contentField.DefaultValue;

                // The memorized-field store is created on first use.
                if (App.MemorizedItemFields == null)
                {
                    App.MemorizedItemFields = new Dictionary<string, object>();
                }

                if (itemViewModel.EditMode == Helpers.Settings.EditMode.Add)
                {
                    // If default value of field == null and value of field exists in the memory, then use value from memory rather than default initialization
                    if (defaultValue != null)
                    {
                        // In Add mode a non-null default value wins over both the memorized value
                        // and the stored content.
                        value = defaultValue;
                    }
                    else if (!App.MemorizedItemFields.TryGetValue(fieldName, out value) || value == null)
                    {
                        // A TryGetValue miss sets value to null, so the content value is fetched
                        // again to replace it.
                        getContentFieldValue(itemViewModel, fieldName, type, out value);
                    }
                }

                // Entries, autocomplete, scan and clear buttons follow this flag. Date pickers,
                // time pickers and switches use contentField.Enabled alone.
                bool isEnabled = itemViewModel.EditMode != Helpers.Settings.EditMode.View && contentField.Enabled;
                var fieldValueRow = rowCountForLayoutIteration + 1;
                switch (type)
                {
                    case DataType.NumericEntry:
                    case DataType.AutoComplete:
                    case DataType.TextEntry:
                    case DataType.Default:
                    case DataType.Expression:
                        Xamarin.Forms.View customContentField;
                        switch (type)
                        {
                            case DataType.AutoComplete:
                                // Autocomplete fields get a ContextHelpEntry. Its view model
                                // receives a copy of ContentItemHelp, or an empty dictionary.
                                // GetItem reads the current form through actualizeFields without
                                // saving, so fields that fail validation are skipped instead of
                                // reported. The entry does not use value; its text is set by
                                // initializeSearchBarValue.
                                var searchbar = new ContextHelpEntry
                                {
                                    ViewModel = new ContextHelpViewModel
                                    {
                                        Item = this.ViewModel.Item,
                                        ContentItem = this.ViewModel.ContentItemHelp?.ToDictionary(e => e.Key, e => e.Value) ?? new Dictionary<string, object>(),
                                        FieldCode = fieldName,
                                        GetItem = () => actualizeFields(ItemsGrid, false)
                                    },
                                    ControlName = fieldName,
                                    IsAutoTextSelectionEnabled = true,
                                    IsEnabled = isEnabled,
                                    IsRequired = contentField.Required,
                                    DefaultValue = contentField.DefaultValue,
                                    Caption = contentField.DisplayName,
                                    Length = contentField.Length,
                                    BackgroundColor = contentField.Required && contentField.Enabled ? Color.FromHex("#ffeaea") : Color.Transparent,
                                    SuggestionItemDataTemplate = new DataTemplate(() =>
                                    {
                                        // Each suggestion is shown as a cell with one medium-size
                                        // label bound one-way to AutoCompleteValue.Name.
                                        var viewCell = new ViewCell();
                                        var itemStackLayout = new StackLayout { Padding = new Thickness(0, 10, 0, 10) };
#pragma warning disable Coc019 // Do not use literals.
                                        var nameLabel = new Label { FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
#pragma warning restore 618
#pragma warning restore Coc019 // Do not use literals.
                                        nameLabel.SetBinding(Label.TextProperty, $"{nameof(AutoCompleteValue.Name)}", BindingMode.OneWay);
                                        itemStackLayout.Children.Add(nameLabel);
                                        viewCell.View = itemStackLayout;

                                        return viewCell;
                                    })
                                };
                                initializeSearchBarValue(searchbar, fieldName);

                                // When suggestions appear, the scroll view waits 0.3 seconds and
                                // then scrolls so that the entry is at the top.
                                searchbar.AvailableSuggestions.CollectionChanged += async (sender, args) =>
                                {
                                    if (searchbar.AvailableSuggestions.Any())
                                    {
                                        await Task.Delay(TimeSpan.FromSeconds(0.3));
                                        await ItemScrollView.ScrollToAsync(searchbar.Entry, ScrollToPosition.Start, true);
                                    }
                                };

                                // This entry's busy state joins the combined binding that drives
                                // LoadingIndicator.
                                requiredBinding.Bindings.Add(new Binding("IsBusy", source: searchbar.ViewModel));
                                customContentField = searchbar;
                                searchbar.TextChanged += searchbarTextChanged;
                                break;
                            default:
#pragma warning disable Coc019 // Do not use literals.
                                // Numeric, text, default and expression fields share CustomEntry.
                                // Convert.ToString gives an empty string for a null value, and
                                // only NumericEntry gets the numeric keyboard.
                                customContentField = new CustomEntry
                                {
                                    Name = fieldName,
                                    Text = Convert.ToString(value),
                                    IsRequired = contentField.Required,
                                    DefaultValue = contentField.DefaultValue,
                                    Type = type,
                                    Keyboard = type == DataType.NumericEntry ? Keyboard.Numeric : Keyboard.Text,
                                    Placeholder = contentField.DisplayName,
                                    Length = contentField.Length,
                                    IsVisible = contentField.VisibleOnEdit,
                                    IsEnabled = isEnabled,
                                    BackgroundColor = contentField.Required && contentField.Enabled ? Color.FromHex("#ffeaea") : Color.Transparent
                                };
#pragma warning restore 618
#pragma warning restore Coc019 // Do not use literals.

                                // The input filter is attached only when a length limit exists or
                                // the field is numeric. The handler acts only on NumericEntry and
                                // TextEntry, so default and expression fields with a length are
                                // left unfiltered.
                                if (contentField.Length > 0 || type == DataType.NumericEntry)
                                {
                                    if (customContentField is CustomEntry numericField)
                                    {
                                        numericField.Precision = contentField.Precision;
                                        numericField.TextChanged += customContentFieldTextChanged;
                                    }
                                }

                                break;
                        }

                        // The entry or autocomplete control sits in column 0 of the value row.
                        ItemsGrid.Children.Add(customContentField, 0, fieldValueRow);

                        if (contentField.CanScanQr)
                        {
#pragma warning disable Coc019 // Do not use literals.
                            var qrScannerButton = new ImageButton
                            {
                                Image = "barcode.png",
                                BackgroundColor = Color.Transparent,
                                HeightRequest = 32,
                                WidthRequest = 32,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                IsVisible = isEnabled,
                                IsEnabled = isEnabled,
                                ImageAspect = Aspect.AspectFit
                            };
#pragma warning restore Coc019 // Do not use literals.

                            // After this increment the index points at the control added just
                            // above. For example, with a caption at 0, the entry is at 1, so
                            // scanIndex is 1 and the button becomes index 2.
                            rowCountForScanning++;
                            var scanIndex = rowCountForScanning;
                            qrScannerButton.Clicked += (sender, args) =>
                            {
                                if (ViewModel.IsBusy || !isEnabled)
                                {
                                    return;
                                }
                                using (new Busy(ViewModel))
                                {
                                    var scan = scanIndex;
                                    // Asks for a barcode scan through MessagingCenter, passing a
                                    // callback. The callback runs on the main thread, ignores an
                                    // empty result, and writes the text into the child at
                                    // scanIndex.
                                    MessagingCenter.Send(
                                        ApplicationBase.Current,
                                        "ScanBarcode",
                                        new Action<string>(
                                            scanResult => Device.BeginInvokeOnMainThread(
                                                () =>
                                                {
                                                    if (string.IsNullOrEmpty(scanResult))
                                                    {
                                                        return;
                                                    }

                                                    var scannedTextView = ItemsGrid.Children[scan] as Entry;
                                                    var scannedContextEntry = ItemsGrid.Children[scan] as ContextHelpEntry;
                                                    if (scannedTextView != null)
                                                    {
                                                        scannedTextView.Text = scanResult;
                                                    }
                                                    else if (scannedContextEntry != null)
                                                    {
                                                        scannedContextEntry.Text = scanResult;
                                                    }
                                                    else
                                                    {
                                                        // If the child at the stored index is neither an
                                                        // Entry nor a ContextHelpEntry, the user gets a
                                                        // toast instead.
                                                        UserDialogs.Instance.Toast(WmsResources.CannotScanQrForField);
                                                    }
                                                })));
                                }
                            };

                            // Counts the scan button, so the index again points at the last child
                            // added.
                            rowCountForScanning++;
                            ItemsGrid.Children.Add(qrScannerButton, 1, fieldValueRow);
                        }
                        else
                        {
                            // Counts the control itself when there is no scan button.
                            rowCountForScanning++;
                        }

                        break;
                    case DataType.DatePicker:
                        // The date picker takes 60% and the time picker 30% of this width. For a
                        // page 400 wide, 400 - 48 - 30 = 322 gives widths of 193.2 and 96.6.
                        var fieldWidth = Application.Current.MainPage.Width - 48 - 30;
                        DateTime dataTime;
                        // The value goes through ToString and TryParse. A null or unparsable value
                        // gives no date, and the field starts out marked cleared.
                        var nullableDate = DateTime.TryParse(value != null ? value.ToString() : null, out dataTime) ? (DateTime?)dataTime : null;
                        var dateField = new CustomDatePicker
                        {
                            Name = fieldName,
                            NullableDate = nullableDate,
                            IsRequired = contentField.Required,
                            DefaultValue = contentField.DefaultValue,
                            Type = type,
                            IsVisible = contentField.VisibleOnEdit,
                            IsEnabled = contentField.Enabled,
                            HorizontalOptions = LayoutOptions.Start,
                            WidthRequest = fieldWidth * 0.6,
                            BackgroundColor = contentField.Required && contentField.Enabled ? Color.FromHex("#ffeaea") : Color.Transparent,
                            WasCleaned = !nullableDate.HasValue,
                            TextColor = Device.RuntimePlatform == Device.UWP && !nullableDate.HasValue ? Color.Transparent : Color.Black
                        };

                        // Focusing the picker ends the cleared state and makes its text visible
                        // again.
                        dateField.Focused += customDateFieldFocused;

                        ItemsGrid.Children.Add(dateField, 0, fieldValueRow);
                        rowCountForScanning++;

                        // With the DateTime format, a time picker shares the date's cell, aligned
                        // to the end. Its "Time_" name prefix is how actualizeFields pairs it with
                        // the date.
                        if (contentField.DateTimeFormat == DateTimeFormat.DateTime)
                        {
                            var timeField = new CustomTimePicker
                            {
                                Name = $"Time_{fieldName}",
                                IsRequired = contentField.Required,
                                DefaultValue = contentField.DefaultValue,
                                Type = type,
                                IsVisible = contentField.VisibleOnEdit,
                                IsEnabled = contentField.Enabled,
                                BackgroundColor = contentField.Required && contentField.Enabled ? Color.FromHex("#ffeaea") : Color.Transparent,
                                HorizontalOptions = LayoutOptions.End,
                                WidthRequest = fieldWidth * 0.3,
                                NullableTime = nullableDate?.TimeOfDay
                            };

                            // Picking a time makes the date count as set. An empty date becomes
                            // today's date, so the time has a day to attach to.
                            timeField.PropertyChanged += (sender, args) =>
                            {
                                if (args.PropertyName == "Time" && sender is CustomTimePicker)
                                {
                                    dateField.WasCleaned = false;
                                    dateField.TextColor = Color.Black;
                                    if (!dateField.NullableDate.HasValue)
                                    {
                                        dateField.NullableDate = DateTime.Now.Date;
                                    }
                                }
                            };
                            ItemsGrid.Children.Add(timeField, 0, fieldValueRow);
                            rowCountForScanning++;
                        }

                        // Only enabled date fields get a clear button, placed in column 1.
                        if (isEnabled)
                        {
                            var clearDateButton = new ExtendedButton
                            {
                                Image = "ic_action_discard.png",
                                BackgroundColor = Color.Transparent,
                                HeightRequest = 32,
                                WidthRequest = 32,
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.Center,
                                IsVisible = isEnabled,
                                IsEnabled = isEnabled
                                
                            };

                            // Index of the last picker added: the time picker when present,
                            // otherwise the date picker. For example, with a caption at 5, date at
                            // 6 and time at 7, this is 7 and the date is found at 7 - 1 = 6.
                            var clearDateIndex = rowCountForScanning;
                            clearDateButton.Clicked += (sender, args) =>
                            {
                                if (ViewModel.IsBusy || !isEnabled)
                                {
                                    return;
                                }

                                using (new Busy(this.ViewModel))
                                {
                                    var clearDate = clearDateIndex;

                                    // With the DateTime format the index holds the time picker and
                                    // the date picker is one before it. Otherwise the index holds
                                    // the date picker itself.
                                    if (contentField.DateTimeFormat == DateTimeFormat.DateTime)
                                    {
                                        if (ItemsGrid.Children[clearDate] is CustomTimePicker timePickerView)
                                        {
                                            // The time resets to 00:00, which is
                                            // DateTime.MinValue.TimeOfDay.
                                            timePickerView.NullableTime = DateTime.MinValue.TimeOfDay;
                                        }
                                        if (ItemsGrid.Children[clearDate - 1] is CustomDatePicker datePickerView)
                                        {
                                            // Clearing sets the date to null, and the cleared flag
                                            // and UWP transparent text hide it.
                                            datePickerView.NullableDate = null;
                                            datePickerView.WasCleaned = true;
                                            if (Device.RuntimePlatform == Device.UWP)
                                            {
                                                datePickerView.TextColor = Color.Transparent;
                                            }
                                        }
                                    }
                                    else

                                    if (ItemsGrid.Children[clearDate] is CustomDatePicker datePickerView)
                                    {
                                        datePickerView.NullableDate = null;
                                        datePickerView.WasCleaned = true;
                                        if (Device.RuntimePlatform == Device.UWP)
                                        {
                                            datePickerView.TextColor = Color.Transparent;
                                        }
                                    }
                                }
                            };

                            ItemsGrid.Children.Add(clearDateButton, 1, fieldValueRow);
                            rowCountForScanning++;
                        }
                        // Without a clear button nothing more is counted: the date picker and the
                        // optional time picker were counted as they were added above.
                        
                        break;
                    case DataType.Switch:
                        // The switch accepts numeric or boolean text. "1" parses to 1 > 0 and
                        // turns it on, "True" parses as a bool, and null, "0" or "false" leave it
                        // off.
                        double.TryParse(value != null ? value.ToString() : null, out var num);
                        bool.TryParse(value != null ? value.ToString() : null, out var toggled);
                        var switchField = new CustomSwitch
                        {
                            Name = fieldName,
                            IsToggled = (num > 0) | toggled,
                            Type = type,
                            IsVisible = contentField.VisibleOnEdit,
                            IsEnabled = contentField.Enabled,
                            HorizontalOptions = LayoutOptions.EndAndExpand,
                            DefaultValue = contentField.DefaultValue
                        };
                        // The switch goes into the caption row beside its label. The decrement
                        // below offsets the += 2, so it uses one row.
                        ItemsGrid.Children.Add(switchField, 0, captionRow);
                        rowCountForScanning++;
                        rowCountForLayoutIteration--;
                        break;
                }

                // Moves to the next field's caption row.
                rowCountForLayoutIteration += 2;
            }

            // Add rows for layout
            for (var i = 0; i < rowCountForLayoutIteration; i++)
            {
                // Adds one Auto-height row for each row counted above.
                ItemsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            // The page's own busy state is the last input of the combined indicator binding.
            requiredBinding.Bindings.Add(new Binding("IsBusy", BindingMode.OneWay, source: this.ViewModel));

            LoadingIndicator.SetBinding(ExtendedActivityIndicator.IsRunningProperty, requiredBinding.ProvideValue(LoadingIndicator));
        }


        /// <summary>
        /// Reverses the cleared state set by the clear button: the picker counts as having a value
        /// again, and its text is shown in black.
        /// </summary>
        private void customDateFieldFocused(object sender, FocusEventArgs e)
        {
            var dateField = sender as CustomDatePicker;
            if (dateField != null)
            {
                dateField.WasCleaned = false;
                dateField.TextColor = Color.Black;
            }

        }

        /// <summary>
        /// When AutoCompleteContent holds text for the field, the stored Content value becomes the
        /// selected item's Code and the text is shown without opening suggestions. Otherwise a
        /// stored Content value is queued as plain text for OnLoaded, with no selected item.
        /// </summary>
        private void initializeSearchBarValue(ContextHelpEntry searchbar, string fieldName)
        {
            if (this.ViewModel.AutoCompleteContent != null && this.ViewModel.AutoCompleteContent.TryGetValue(fieldName, out var text) && text != null)
            {
                if (this.ViewModel.Content.TryGetValue(fieldName, out var value) && value != null)
                {
                    searchbar.SelectedItem = new AutoCompleteValue { Code = Convert.ToString(value) };
                }
                searchbar.SetTextWithoutSuggestions(Convert.ToString(text));
            }
            else if (this.ViewModel.Content.TryGetValue(fieldName, out var value) && value != null)
            {
                _contextHelpEntriesToInitialize.Add((searchbar, Convert.ToString(value)));
            }
        }

        /// <summary>
        /// Copies Content and AutoCompleteContent, then overwrites entries from each control in the
        /// grid by its name. When saveContent is false, failed required checks skip the field
        /// instead of showing an error, unselected autocomplete text is not rejected, and the view
        /// model is not updated. Memorized fields are updated in both modes.
        /// </summary>
        private Item actualizeFields(Xamarin.Forms.Grid grid, bool saveContent = true)
        {
            // A separate dictionary, so ViewModel.Content stays unchanged until the commit at the
            // end.
            var valuesDict = new ObservableDictionary<string, object>();
            foreach (var valueKv in this.ViewModel.Content)
            {
                valuesDict[valueKv.Key] = valueKv.Value;
            }

            var autoCompleteDict = new Dictionary<object, object>();
            if (this.ViewModel.AutoCompleteContent != null)
            {
                foreach (var valueKv in this.ViewModel.AutoCompleteContent)
                {
                    autoCompleteDict[valueKv.Key] = valueKv.Value;
                }
            }

            // Labels, buttons and time pickers match none of the checks below; time pickers are
            // read through their date picker.
            foreach (var view in grid.Children)
            {
                var dateField = view as CustomDatePicker;
                if (dateField != null)
                {
                    // A date field with no name is still validated but is not stored.
                    var fieldName = string.IsNullOrWhiteSpace(dateField.Name) ? string.Empty : dateField.Name;
                    var date = dateField.NullableDate;
                    if (date.HasValue)
                    {
                        // The matching time picker is found by name. It is named "Time_" plus the
                        // date field's name, so an exact name match finds it.
                        var time = (grid.Children.FirstOrDefault(c => c is CustomTimePicker 
                                                                      && ((CustomTimePicker)c).Name == $"Time_{fieldName}") as CustomTimePicker)?.NullableTime;
                        if (time.HasValue)
                        {
                            // Keeps the day of the date and adds the picker's time, so a time of
                            // 14:30 gives that day at 14:30.
                            date = date.Value.Date.Add(time.Value);
                        }
                    }

                    // This check uses the non-nullable Date property, not NullableDate, and runs
                    // only when the network was reachable at the click.
                    if (dateField.IsRequired && dateField.Date == DateTime.MinValue && _connectionStatus)
                    {
                        // Convert.ToDateTime returns DateTime.MinValue for a null default, which
                        // selects the error branch. A default string that is not a date throws.
                        if (Convert.ToDateTime(dateField.DefaultValue) != DateTime.MinValue)
                        {
                            date = Convert.ToDateTime(dateField.DefaultValue);
                        }
                        else
                        {
                            if (!saveContent)
                            {
                                continue;
                            }
                            // The error names the field by its name, not its caption, and is shown
                            // for 2000 ms.
                            UserDialogs.Instance.ShowError(string.Format(WmsResources.RequiredField, fieldName), 2000);
                            return null;
                        }
                    }

                    if (string.IsNullOrWhiteSpace(fieldName))
                    {
                        continue;
                    }

                    // The combined date and time is memorized and stored, and it may be null.
                    tryRememberField(fieldName, date);
                    valuesDict[fieldName] = date;
                }

                // Values from CustomEntry are stored as strings, numeric fields included.
                var numericField = view as CustomEntry;
                if (numericField != null)
                {
                    var fieldValue = numericField.Text;
                    // Whitespace counts as empty. A non-empty default replaces the value; with no
                    // default, the save is aborted.
                    if (numericField.IsRequired && string.IsNullOrWhiteSpace(fieldValue) && _connectionStatus)
                    {
                        var defaultValue = Convert.ToString(numericField.DefaultValue);
                        if (!string.IsNullOrEmpty(defaultValue))
                        {
                            fieldValue = defaultValue;
                        }
                        else
                        {
                            if (!saveContent)
                            {
                                continue;
                            }
                            UserDialogs.Instance.ShowError(string.Format(WmsResources.RequiredField, numericField.Placeholder), 2000);
                            return null;
                        }
                    }

                    var fieldName = numericField.Name;
                    if (string.IsNullOrWhiteSpace(fieldName))
                    {
                        continue;
                    }

                    tryRememberField(fieldName, fieldValue);
                    valuesDict[fieldName] = fieldValue;
                }

                var switchField = view as CustomSwitch;
                if (switchField != null)
                {
                    // Switches are stored as bool values and are never checked as required.
                    var fieldValue = switchField.IsToggled;
                    var fieldName = switchField.Name;
                    if (string.IsNullOrWhiteSpace(fieldName))
                    {
                        continue;
                    }

                    tryRememberField(fieldName, fieldValue);
                    valuesDict[fieldName] = fieldValue;
                }

                var contextHelpEntry = view as ContextHelpEntry;
                if (contextHelpEntry != null)
                {
                    // The default is used only when the field is required, its text is blank, the
                    // network was reachable, and a default exists.
                    var fieldDefaultValue = string.Empty;
                    if (contextHelpEntry.IsRequired && string.IsNullOrWhiteSpace(contextHelpEntry.Text) && _connectionStatus)
                    {
                        var defaultValue = Convert.ToString(contextHelpEntry.DefaultValue);
                        if (!string.IsNullOrEmpty(defaultValue))
                        {
                            fieldDefaultValue = defaultValue;
                        }
                        else
                        {
                            if (!saveContent)
                            {
                                continue;
                            }
                            UserDialogs.Instance.ShowError(string.Format(WmsResources.RequiredField, contextHelpEntry.Caption), 2000);
                            return null;
                        }
                    }

                    var selectedItem = contextHelpEntry.SelectedItem as AutoCompleteValue;
                    var fieldName = contextHelpEntry.ControlName;
                    // A chosen suggestion stores its Code, not the shown text. The text is kept
                    // separately in autoCompleteDict.
                    if (selectedItem != null)
                    {
                        var value = selectedItem.Code;
                        valuesDict[fieldName] = value;
                    }
                    else
                    {
                        // When saving, typed text that was not picked from the suggestions focuses
                        // the entry, shows a toast and aborts the save.
                        if (saveContent && !string.IsNullOrEmpty(contextHelpEntry.Text))
                        {
                            contextHelpEntry.Focus();
                            UserDialogs.Instance.Toast(WmsResources.YouMustSelectValueFromList);
                            return null;
                        }

                        // With no selection, the field stores the required default if one applied
                        // above, otherwise null.
                        var defVal = contextHelpEntry.IsRequired && !string.IsNullOrEmpty(fieldDefaultValue) ? fieldDefaultValue : null;
                        valuesDict[fieldName] = defVal;
                    }

                    // Entry text is recorded only when the view model already had an
                    // AutoCompleteContent dictionary.
                    if (this.ViewModel.AutoCompleteContent != null)
                    {
                        autoCompleteDict[fieldName] = contextHelpEntry.Text;
                    }
                }
            }

            // The view model gets the new values before any server call. A later save failure
            // leaves the edited values in the view model.
            if (saveContent)
            {
                this.ViewModel.Content = valuesDict;
                this.ViewModel.AutoCompleteContent = autoCompleteDict;
            }

            // When saving, Content and AutoCompleteContent are the same dictionary objects just
            // assigned to the view model.
            return new Item
            {
                Id = ViewModel.Id,
                DocumentId = ViewModel.DocumentId,
                AdditionalKeys = ViewModel.AdditionalKeys,
                ParentItemId = ViewModel.ParentItemId,
                QrCode = ViewModel.QrCode,
                TimeStamp = ViewModel.Time,
                Type = ViewModel.Type,
                ProcessType = ViewModel.ProcessType,
                Description = ViewModel.Description,
                DescriptionInGrid = ViewModel.DescriptionInGrid,
                Content = valuesDict,
                AutoCompleteContent = autoCompleteDict,
                StripHexColor = ViewModel.StripHexColor
            };
        }

        /// <summary>
        /// Looks up the initial value of a field, creating Content when missing. A missing key gets
        /// a default for its type, which is also written into Content under fieldName, while the
        /// lookup uses the uppercased name.
        /// </summary>
        private void getContentFieldValue(ItemViewModel itemViewModel, string fieldName, DataType type, out object fieldValue)
        {
            if (itemViewModel.Content == null)
            {
                itemViewModel.Content = new ObservableDictionary<string, object>();
            }

            if (itemViewModel.Content.TryGetValue(fieldName.ToUpper(), out var value))
            {
                if (type == DataType.DatePicker)
                {
                    DateTime dataTime;
                    var curDate = DateTime.TryParse(value != null ? value.ToString() : null, out dataTime) ? (DateTime?)dataTime : null;
                    TimeSpan defaultTime = new TimeSpan(0, 0, 0);
                    if (curDate == null)
                    {
                        fieldValue = null;
                    }
                    else
                    {
                        // A midnight time keeps the parsed value. Otherwise ToLocalTime treats
                        // Unspecified and Utc values as UTC, so 10:00 Unspecified becomes 12:00 on
                        // a device at UTC+2. Local values are unchanged.
                        fieldValue = (dataTime.TimeOfDay == defaultTime) ? curDate : dataTime.ToLocalTime();
                    }
                }
                else
                {
                    fieldValue = value;
                }
            }
            else
            {
                // Numbers default to 0, dates to DateTime.MinValue, switches to false, and all
                // other types to an empty string.
                switch (type)
                {
                    case DataType.NumericEntry:
                        fieldValue = 0;
                        break;
                    case DataType.TextEntry:
                        fieldValue = string.Empty;
                        break;
                    case DataType.DatePicker:
                        fieldValue = DateTime.MinValue;
                        break;
                    case DataType.Switch:
                        fieldValue = false;
                        break;
                    case DataType.Default:
                        fieldValue = string.Empty;
                        break;
                    case DataType.AutoComplete:
                        fieldValue = string.Empty;
                        break;
                    default:
                        fieldValue = string.Empty;
                        break;
                }

                itemViewModel.Content[fieldName] = fieldValue;
            }
        }

        /// <summary>
        /// Input filter for CustomEntry. Numeric fields keep only text that fits the length and
        /// precision pattern. Text fields are cut to Length. Setting Text raises this handler
        /// again, and the new text then passes.
        /// </summary>
        private static void customContentFieldTextChanged(object sender, TextChangedEventArgs args)
        {
            var customEntry = sender as CustomEntry;
            if (customEntry == null)
            {
                return;
            }
            var oldText = args.OldTextValue;
            if (customEntry.Type == DataType.NumericEntry)
            {

                var precision = customEntry.Precision;
                // Digits allowed before the separator, at least 1. For Length 5 and Precision 2
                // that is 3, so "123.45" or "123,4" pass and "1234" reverts to the old text.
                // Length 0 and Precision 0 allow one digit.
                var integerPart = customEntry.Length - precision;
                integerPart = integerPart > 0 ? integerPart : 1;

                var precisionDelimiterPattern = precision > 0 ? "[.,]" : string.Empty;
                var regexPattern = $"^[0-9]{{0,{integerPart}}}({precisionDelimiterPattern}[0-9]{{0,{precision}}})?$";
                var isOldTextMatch = Regex.IsMatch(oldText, regexPattern, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                // If the old text already breaks the pattern (for example, a longer prefilled
                // value), the change is accepted unchecked.
                if (!isOldTextMatch)
                {
                    return;
                }
                var isNewTextMatch = Regex.IsMatch(args.NewTextValue, regexPattern, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                customEntry.Text = isNewTextMatch ? args.NewTextValue : oldText;
            }

            if (customEntry.Type == DataType.TextEntry)
            {
                // A Length of 0 means no limit.
                if (customEntry.Length == 0)
                {
                    return;
                }

                if (customEntry.Text.Length <= customEntry.Length)
                {
                    return;
                }
                // Keeps the first Length characters, so with Length 3, pasting "abcdef" leaves
                // "abc".
                customEntry.Text = args.NewTextValue.Substring(0, customEntry.Length);
            }
        }

        /// <summary>
        /// Keeps the entry text in step with the event. When a suggestion is selected, its Code is
        /// written into ContentItemHelp under the control name. Entries built earlier hold their
        /// own copy of ContentItemHelp and do not see this change.
        /// </summary>
        private void searchbarTextChanged(object sender, TextChangedEventArgs args)
        {
            var searchbar = sender as ContextHelpEntry;
            if (searchbar == null)
            {
                return;
            }

            searchbar.Text = args.NewTextValue;
            if (searchbar.SelectedItem is AutoCompleteValue item)
            {
                this.ViewModel.ContentItemHelp[searchbar.ControlName] = item.Code;
            }
        }

        protected override void OnDisappearing()
        {
            // Puts the Android keyboard behaviour back to Pan, undoing the Resize set in
            // OnAppearing.
            Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);
            base.OnDisappearing();
        }
    }
}
