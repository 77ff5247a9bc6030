/*
 * Builds an editing form for a process document from its content-field definitions and turns the
 * filled-in controls back into a Process. The constructor lays out the form through setFields and
 * adds a toolbar button. That button's handler reads the controls through actualizeFields. It then
 * saves through DocumentRepository when the network is reachable, or else writes an HTML
 * description and stores the document locally. setFields adds controls to ProcessGrid in a fixed
 * order and records child indexes so that scan and clear buttons can later find their target
 * control, while actualizeFields walks the same children by type. Values move between
 * ViewModel.Content, ViewModel.AutoCompleteContent and App.MemorizedProcessFields, and
 * context-help texts that must wait are queued until OnLoaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.Core;
using Common.Core.Controls;
using Common.Core.Controls.Bindings;
using Common.Core.Converters.MultiValue;
using Common.Core.Model;
using Common.Core.Tools;
using Common.Core.Tools.RequestHandling;
using Common.Core.ViewModel;
using Wms.Controls;
using Wms.Helpers;
using Wms.Model;
using Wms.Repository;
using Wms.Resources;
using Wms.Tools;
using Wms.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Keyboard = Xamarin.Forms.Keyboard;
using Messages = Wms.Tools.Messages;
using MultiBinding = Common.Core.Controls.Bindings.MultiBinding;
using ImageButton = Common.Core.Controls.ImageButton;
using DateTimeFormat = Wms.Model.FieldDateFormat;

namespace Wms.View
{
    public partial class ProcessEditPage
    {
        /// <summary>
        /// Local store used by the offline branch of the save handler, where the document is
        /// written with UpdateDocument instead of being sent through DocumentRepository.
        /// </summary>
        private readonly DocumentLocalDatabaseRepository _documentsLocalDatabaseRepository = DocumentLocalDatabaseRepository.Instance;
        /// <summary>
        /// Network reachability captured at each save click. actualizeFields enforces required
        /// fields only while this is true, so before the first save (it defaults to false) and
        /// after a save without network, required checks are skipped.
        /// </summary>
        private bool _connectionStatus;
        /// <summary>
        /// Context-help entries whose text comes from stored content, queued by
        /// initializeSearchBarValue and written in OnLoaded; each pair holds the control and the
        /// text to put in it.
        /// </summary>
        private List<(ContextHelpEntry contextHelpEntry, string text)> _contextHelpEntriesToInitialize = new List<(ContextHelpEntry contextHelpEntry, string text)>();

        /// <summary>
        /// setFields is async void, so the constructor can return before a re-requested field
        /// structure arrives, and the grid may then be filled after construction.
        /// </summary>
        public ProcessEditPage(ProcessViewModel processViewModel) : base(processViewModel)
        {
            InitializeComponent();

            setFields(processViewModel);

            var saveAndCloseButton = new ToolbarItem
            {
                Text = ViewModel.EditButtonText,
                Icon = (FileImageSource) ViewModel.EditIconName
            };

            saveAndCloseButton.Clicked += async (sender, args) =>
            {
                // Reachability is measured at this moment; the value also steers the required
                // checks inside actualizeFields below.
                _connectionStatus = ApplicationBase.IsNetworkReachable;

                // Clicks while another operation holds the busy flag are ignored, so a double tap
                // does not save twice.
                if (ViewModel.IsBusy)
                {
                    return;
                }

                using (new Busy(ViewModel))
                {
                    // With saveContent true, actualizeFields shows a message and returns null on a
                    // missing required value or an unpicked suggestion; otherwise it writes the
                    // collected values back into ViewModel.Content and AutoCompleteContent before
                    // returning.
                    Process process = actualizeFields(ProcessGrid, true);

                    // Null means a message was already shown; the page stays open so the user can
                    // correct the field.
                    if (process == null)
                    {
                        return;
                    }

                    if (_connectionStatus)
                    {
                        // Save in database
                        SaveRequestResult result = await DocumentRepository.SaveDocument(process);

                        // Only a result without error notifies listeners and leaves the page; on
                        // error the handler stops and the page stays open.
                        if (!RequestHandler.HandleRequestResult(new RequestHandlingParameters
                        {
                            RequestResult = result,
                            IsAwaitingClosureOnErrorMessage = true
                        }).HasError)
                        {
                            // Add mode announces a new process, and any other mode a saved one.
                            MessagingCenter.Send(ViewModel, ViewModel.EditMode == Helpers.Settings.EditMode.Add
                                ? Messages.ProcessAdded
                                : Messages.ProcessSaved);

                            // Label data returned by the save request.
                            List<string> ppLabels = result.PrintLabels;
                            // forwarding datas to ProcessPage to print them there
                            if ((Device.RuntimePlatform == Device.UWP) &&
                                (Helpers.Settings.PrintType.CompareEx("LP"))
                                && (ppLabels != null)
                                && (ppLabels.Count > 0))
                            {
                                // The labels go to the previous page, and in this branch the
                                // handler does not pop the page itself.
                                MessagingCenter.Send(ppLabels, Messages.ProcessPreviousPage);
                            }
                            else
                            {
                                // Every other successful save closes the page directly.
                                Navigation.SmartPop();
                            }
                        }
                    }
                    else
                    {
                        // Offline: builds the HTML description for the local copy, one
                        // "<b>caption</b> value<br>" line per item, starting with the time stamp.
                        var description = new StringBuilder();
                        description.AppendFormat("<b>{0}</b> {1}<br>",
                            WmsResources.DateOfAddition,
                            process.TimeStamp);
                        // The QR line appears only when the view model allows scanning.
                        if (ViewModel.CanScanQr)
                        {
                            description.AppendFormat("<b>{0}</b> {1}<br>",
                                "WmsResources.QrCode:",
                                ViewModel.QrCode);
                        }
                        // Adds each field marked VisibleInDescription, looking up its value under
                        // the alias or code in upper case, the same key setFields uses for that
                        // field.
                        foreach (ContentField c in ViewModel.ContentFields.Values)
                        {
                            if (c.VisibleInDescription)
                            {
                                var name = !string.IsNullOrEmpty(c.FieldsAlias)
                                    ? c.FieldsAlias.ToUpper()
                                    : c.Code.ToUpper();

                                // A missing key leaves value null, which AppendFormat writes as
                                // empty text.
                                process.Content.TryGetValue(name.ToUpper(), out var value);
                                description.AppendFormat("<b>{0}</b> {1}<br>",
                                    c.DisplayName,
                                    value);
                            }
                        }
                        string descriptionOld = description.ToString();
                        // Drops the 4-character "<br>" of the last line. The time-stamp line is
                        // always present, so the string is never shorter than 4 characters;
                        // "<b>A</b> 1<br>" becomes "<b>A</b> 1".
                        string descriptionTemp = descriptionOld.Substring(0, descriptionOld.Length - 4);
                        process.Description = descriptionTemp;

                        // The document is stored locally with the new description; nothing is sent
                        // to the server in this branch.
                        _documentsLocalDatabaseRepository.UpdateDocument(process);
                        MessagingCenter.Send(ViewModel, ViewModel.EditMode == Helpers.Settings.EditMode.Add
                            ? Messages.ProcessAdded
                            : Messages.ProcessSaved);
                        Navigation.SmartPop();
                    }
                }
            };

            ToolbarItems.Add(saveAndCloseButton);
        }

        /// <summary>
        /// Android only: Resize makes the window shrink when the soft keyboard opens, so fields
        /// below can still be scrolled into view; OnDisappearing switches back to Pan.
        /// </summary>
        protected override void OnAppearing()
        {
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(
                Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>(),
                Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
            base.OnAppearing();
        }

        protected override void OnLoaded()
        {
            // Writes each queued context-help text once the page is loaded.
            foreach (var contextHelpEntry in _contextHelpEntriesToInitialize)
            {
                contextHelpEntry.contextHelpEntry.Text = contextHelpEntry.text;
            }

            // Replaces the list so that a later load does not apply the same texts again.
            _contextHelpEntriesToInitialize = new List<(ContextHelpEntry contextHelpEntry, string text)>();
            base.OnLoaded();
        }

        /// <summary>
        /// Stores a value in App.MemorizedProcessFields when a field with Remember set has a code
        /// matching fieldName. In Add mode, setFields reads that dictionary to prefill the next
        /// document. The key is the field's code in upper case.
        /// </summary>
        private void tryRememberField(string fieldName, object value)
        {
            // Only the first matching field is used; if none matches, nothing is stored.
            ContentField contentField = ViewModel.ContentFields.Values
                .FirstOrDefault(f => f.Remember && f.Code.ToUpper().CompareEx(fieldName));

            if (contentField != null)
            {
                App.MemorizedProcessFields[contentField.Code.ToUpper()] = value;
            }
        }

        /// <summary>
        /// Each visible field takes a caption row and a control row in ProcessGrid. numberScan
        /// tracks the child index of the last control added, so button handlers can find their
        /// target by index. At the end the method adds one auto-height row per used row and binds
        /// the loading indicator.
        /// </summary>
        private async void setFields(ProcessViewModel processViewModel)
        {
            Dictionary<string, ContentField> contentFields = processViewModel.ContentFields;

            // An empty structure leaves the grid empty and the loading indicator unbound.
            if (!contentFields.Any())
            {
                return;
            }

            // Any default value starting with "=" triggers a fresh request for the field
            // structure, and the returned fields replace the ones from the view model.
            if (contentFields.Values.ToList().FirstOrDefault(f =>
                !string.IsNullOrEmpty(Convert.ToString(f.DefaultValue)) && Convert.ToString(f.DefaultValue).StartsWith("="))
                != null)
            {
                // Перезапрашиваем структуру документа, что бы получить значения, переданные сканером
                ContentFieldsRequestResult r = await DocumentRepository.GetActualContentFields(ViewModel.Type);
                // Keyed by alias or code in upper case; ToDictionary throws if two fields produce
                // the same key.
                contentFields = r.ContentFields
                    .ToDictionary(f => string.IsNullOrEmpty(f.FieldsAlias) ? f.Code.ToUpper() : f.FieldsAlias.ToUpper(), f => f);
            }

            // ORs the IsBusy flags of every context-help view model and of the page view model;
            // the result drives LoadingIndicator.IsRunning at the end.
            var opacityMultiBinding = new MultiBinding {Converter = new MultiBoolOrConverter()};
            // Next free grid row. A text-like or date field uses two rows, a switch one.
            int row = 0;
            // Index in ProcessGrid.Children of the last control this loop added, starting before
            // the first. It matches the real index only while the grid receives its children
            // solely from this loop, in this order.
            int numberScan = -1;
            foreach (ContentField contentField in contentFields.Values)
            {
                // Key under which the field's value is read and written: the alias if set, else
                // the code, both in upper case.
                string contentFieldName = string.IsNullOrEmpty(contentField.FieldsAlias)
                    ? contentField.Code.ToUpper()
                    : contentField.FieldsAlias.ToUpper();
                // Maps the one-letter type code to a control kind: "N" numeric entry, "S" text,
                // "D" date picker, "C" switch, "A" autocomplete, "E" expression. Any other code,
                // including null, becomes Default and is shown as a text entry.
                DataType dataType = contentField.Type == "N"
                    ? DataType.NumericEntry
                    : contentField.Type == "S"
                        ? DataType.TextEntry
                        : contentField.Type == "D"
                            ? DataType.DatePicker
                            : contentField.Type == "C"
                                ? DataType.Switch
                                : contentField.Type == "A"
                                    ? DataType.AutoComplete
                                    : contentField.Type == "E"
                                        ? DataType.Expression
                                        : DataType.Default;
                // Если поле должно быть видно на редактировании
                // Описание поля
                if (contentField.VisibleOnEdit)
                {
                    object fieldValue;
                    // Reads the stored content value, or stores and returns a type default when
                    // none exists.
                    getContentFieldValue(processViewModel, contentFieldName, dataType, out fieldValue);

                    // Caption in column 0 of the current row. Only required and enabled switches
                    // tint the caption pink, since the switch itself is placed in this same row.
                    ProcessGrid.Children.Add(new Label
                    {
                        Text = contentField.DisplayName,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.Black,
                        BackgroundColor = dataType == DataType.Switch && contentField.Required && contentField.Enabled
                            ? Color.FromHex("#ffeaea")
                            : Color.Transparent
                    }, 0, row);
                    // numberScan now holds the index of this caption.
                    numberScan++;

                    object defaultValue = contentField.DefaultValue;

                    // Created on first use so the Add-mode lookup below can run.
                    if (App.MemorizedProcessFields == null)
                    {
                        App.MemorizedProcessFields = new Dictionary<string, object>();
                    }

                    // New documents prefer the field's default value, then a value remembered from
                    // an earlier document, then the stored content value. Edit and View modes keep
                    // the stored content value read above.
                    if (processViewModel.EditMode == Helpers.Settings.EditMode.Add)
                    {
                        if (defaultValue != null)
                        {
                            fieldValue = defaultValue;
                        }
                        else if (!App.MemorizedProcessFields.TryGetValue(contentFieldName, out fieldValue) || fieldValue == null)
                        {
                            getContentFieldValue(processViewModel, contentFieldName, dataType, out fieldValue);
                        }
                    }

                    // Controls are read-only in View mode and for fields that are not enabled.
                    bool isEnabled = processViewModel.EditMode != Helpers.Settings.EditMode.View
                                     && contentField.Enabled;

                    // Text-like kinds share one layout: the control sits in row+1, column 0, and
                    // an optional scan button in column 1.
                    if (dataType == DataType.NumericEntry
                        || dataType == DataType.TextEntry
                        || dataType == DataType.AutoComplete
                        || dataType == DataType.Default
                        || dataType == DataType.Expression)
                    {
                        ContextHelpEntry searchbar;
                        Xamarin.Forms.View customContentField;
                        switch (dataType)
                        {
                            case DataType.AutoComplete:
                                // GetProcess gives the entry a Process built from the current
                                // controls by actualizeFields with saveContent false, which shows
                                // no messages and leaves the view model unchanged.
                                var contextHelpEntry = new ContextHelpEntry
                                {
                                    ViewModel = new ContextHelpViewModel
                                    {
                                        Process = ViewModel.Process,
                                        ContentProcess = ViewModel.Content?
                                            .ToDictionary(e => e.Key, e => e.Value) ?? new Dictionary<string, dynamic>(),
                                        ContentItem = ViewModel.ContentProcessHelp,
                                        FieldCode = contentFieldName,
                                        GetProcess = () =>
                                        {
                                            return actualizeFields(ProcessGrid, false);
                                        }
                                    },
                                    ControlName = contentFieldName,
                                    IsAutoTextSelectionEnabled = true,
                                    IsEnabled = isEnabled,
                                    IsRequired = contentField.Required,
                                    DefaultValue = contentField.DefaultValue,
                                    Caption = contentField.DisplayName,
                                    Length = contentField.Length,
                                    BackgroundColor = contentField.Required && contentField.Enabled
                                        ? Color.FromHex("#ffeaea")
                                        : Color.Transparent,
                                    SuggestionItemDataTemplate = new DataTemplate(() =>
                                    {
                                        // Each suggestion row shows the item's Name property in a
                                        // medium label with vertical padding.
                                        var viewCell = new ViewCell();

                                        // Наименование обращения
                                        var nameLabel = new Label
                                        {
                                            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                                        };

                                        var stackLayout = new StackLayout
                                        {
                                            Padding = new Thickness(0, 10, 0, 10),
                                            Children =
                                            {
                                                nameLabel
                                            }
                                        };

                                        nameLabel.SetBinding(Label.TextProperty, "Name", BindingMode.OneWay);

                                        viewCell.View = stackLayout;

                                        return viewCell;
                                    })
                                };

                                searchbar = contextHelpEntry;
                                // Sets the starting text before TextChanged is hooked up below, so
                                // that this text does not run searchbarTextChanged.
                                initializeSearchBarValue(contextHelpEntry, contentFieldName);
                                // When suggestions appear, waits 0.3 s and then scrolls the entry
                                // to the top of ProcessScrollView.
                                searchbar.AvailableSuggestions.CollectionChanged += async (sender, args) =>
                                {
                                    if (searchbar.AvailableSuggestions.Any())
                                    {
                                        await Task.Delay(TimeSpan.FromSeconds(0.3));
                                        await ProcessScrollView.ScrollToAsync(searchbar.Entry, ScrollToPosition.Start, true);
                                    }
                                };

                                // Adds this entry's busy flag to the loading-indicator OR.
                                opacityMultiBinding.Bindings.Add(new Binding(nameof(Page.IsBusy), source: searchbar.ViewModel));
                                customContentField = searchbar;

                                contextHelpEntry.TextChanged += searchbarTextChanged;
                                break;
                            default:
                                // Numeric and the remaining text-like kinds share CustomEntry;
                                // only the numeric kind gets the numeric keyboard.
                                Keyboard fieldKeyboard = dataType == DataType.NumericEntry ? Keyboard.Numeric : Keyboard.Text;
                                var customEntry = new CustomEntry
                                {
                                    Name = contentFieldName,
                                    Text = Convert.ToString(fieldValue),
                                    IsRequired = contentField.Required,
                                    DefaultValue = contentField.DefaultValue,
                                    Type = dataType,
                                    Placeholder = contentField.DisplayName,
                                    Keyboard = fieldKeyboard,
                                    Length = contentField.Length,
                                    IsVisible = contentField.VisibleOnEdit,
                                    IsEnabled = isEnabled,
                                    BackgroundColor = contentField.Required && contentField.Enabled
                                        ? Color.FromHex("#ffeaea")
                                        : Color.Transparent
                                };

                                customContentField = customEntry;

                                // The input filter is attached only to numeric fields or fields
                                // with a length limit; a text field with Length 0 accepts any
                                // length.
                                if ((contentField.Length > 0) || (dataType == DataType.NumericEntry))
                                {
                                    customEntry.Precision = contentField.Precision;
                                    customEntry.TextChanged += customContentFieldTextChanged;
                                }

                                break;
                        }

                        // The control goes in the row under its caption.
                        ProcessGrid.Children.Add(customContentField, 0, row + 1);

                        if (contentField.CanScanQr)
                        {
                            // The scan button is shown and enabled only when the control is
                            // editable.
                            var button = new ImageButton
                            {
                                Image = (FileImageSource) "barcode.png",
                                BackgroundColor = Color.Transparent,
                                HeightRequest = 32,
                                WidthRequest = 32,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                IsVisible = isEnabled,
                                IsEnabled = isEnabled,
                                ImageAspect = Aspect.AspectFit
                            };

                            // numberScan now points at the control added above, which the handler
                            // captures in scanIndex.
                            numberScan++;
                            int scanIndex = numberScan;
                            // Sends the app-level "ScanBarcode" message with a callback. The Busy
                            // scope covers only the send; the callback runs later on the main
                            // thread and writes a non-empty result into the control at the
                            // captured index.
                            button.Clicked += (sender, args) =>
                            {
                                if (ViewModel.IsBusy || !isEnabled)
                                {
                                    return;
                                }

                                using (new Busy(ViewModel))
                                {
                                    int scan = scanIndex;
                                    MessagingCenter.Send(ApplicationBase.Current, "ScanBarcode",
                                        new Action<string>(scanResult =>
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                if (string.IsNullOrEmpty(scanResult))
                                                {
                                                    return;
                                                }

                                                // An Entry or a ContextHelpEntry receives the
                                                // scanned text; any other control at that index
                                                // produces a toast.
                                                if (ProcessGrid.Children[scan] is Entry e)
                                                {
                                                    e.Text = scanResult;
                                                }
                                                else if (ProcessGrid.Children[scan] is ContextHelpEntry c)
                                                {
                                                    c.Text = scanResult;
                                                }
                                                else
                                                {
                                                    UserDialogs.Instance.Toast(WmsResources.CannotScanQrForField);
                                                }
                                            });
                                        }));
                                }
                            };

                            // Counts the scan button.
                            numberScan++;
                            ProcessGrid.Children.Add(button, 1, row + 1);
                        }
                        else
                        {
                            // Counts the control when there is no scan button, so both branches
                            // leave numberScan at the last child added.
                            numberScan++;
                        }
                    }

                    // Поле с выбором даты или даты и времени
                    if (dataType == DataType.DatePicker)
                    {
                        // Width available for the pickers is the page width less 78. For example,
                        // 400 gives 322, so the date picker asks for 193.2 and the time picker for
                        // 96.6.
                        double customContentFieldWidth = (Xamarin.Forms.Application.Current.MainPage.Width - 48) - 30;
                        // A null or unparseable value gives a null date, shown as an empty picker
                        // marked as cleaned.
                        var r = (DateTime.TryParse(fieldValue?.ToString(), out DateTime value) ? new DateTime?(value) : null);
                        var customDateField = new CustomDatePicker
                        {
                            Name = contentFieldName,
                            NullableDate = r,
                            IsRequired = contentField.Required,
                            DefaultValue = contentField.DefaultValue,
                            Type = dataType,
                            IsVisible = contentField.VisibleOnEdit,
                            IsEnabled = contentField.Enabled,
                            BackgroundColor = contentField.Required && contentField.Enabled
                                ? Color.FromHex("#ffeaea")
                                : Color.Transparent,
                            HorizontalOptions = LayoutOptions.Start,
                            WidthRequest = customContentFieldWidth * 0.6,
                            WasCleaned = r == null,
                            TextColor = Device.RuntimePlatform == Device.UWP && r == null ? Color.Transparent : Color.Black
                        };

                        // Focusing clears the empty state so the chosen date is drawn in black.
                        customDateField.Focused += customDateFieldFocused;

                        ProcessGrid.Children.Add(customDateField, 0, row + 1);

                        // numberScan now holds the index of the date picker.
                        numberScan++;

                        // поле времени (если дата с временем)
                        if (contentField.DateTimeFormat != DateTimeFormat.Date)
                        {
                            // Date-and-time formats get a time picker in the same cell, aligned
                            // right. Its name is "Time_" plus the field key, which is how
                            // actualizeFields pairs it with the date.
                            var customTimeField = new CustomTimePicker
                            {
                                Name = "Time_" + contentFieldName,
                                IsRequired = contentField.Required,
                                DefaultValue = contentField.DefaultValue,
                                Type = dataType,
                                IsVisible = contentField.VisibleOnEdit,
                                IsEnabled = contentField.Enabled,
                                BackgroundColor = contentField.Required && contentField.Enabled ? Color.FromHex("#ffeaea") : Color.Transparent,
                                HorizontalOptions = LayoutOptions.End,
                                WidthRequest = customContentFieldWidth * 0.3,
                                NullableTime = r?.TimeOfDay
                            };

                            // Picking a time while the date is empty fills the date with today and
                            // makes it visible.
                            customTimeField.PropertyChanged += (sender, args) =>
                            {
                                if (args.PropertyName == nameof(CustomTimePicker.Time)
                                    && sender is CustomTimePicker timePicker)
                                {
                                    customDateField.WasCleaned = false;
                                    customDateField.TextColor = Color.Black;
                                    customDateField.NullableDate ??= DateTime.Now.Date;
                                }
                            };

                            ProcessGrid.Children.Add(customTimeField, 0, row + 1);

                            // numberScan now holds the index of the time picker, directly after
                            // its date picker.
                            numberScan++;
                        }

                        // Кнопка очистки поля даты
                        if (isEnabled)
                        {
                            // The clear button is placed in column 1 and only for editable fields.
                            var buttonDateEntryClear = new ExtendedButton
                            {
                                Image = (FileImageSource) "ic_action_discard.png",
                                BackgroundColor = Color.Transparent,
                                HeightRequest = 32,
                                WidthRequest = 32,
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.Center,
                                IsVisible = isEnabled,
                                IsEnabled = isEnabled
                            };

                            // Index of the last picker: the time picker when there is one, else
                            // the date picker.
                            int clearDateIndex = numberScan;
                            buttonDateEntryClear.Clicked += (sender, args) =>
                            {
                                if (ViewModel.IsBusy || !isEnabled)
                                {
                                    return;
                                }

                                using (new Busy(ViewModel))
                                {
                                    int index = clearDateIndex;

                                    // With a time picker, the date picker is the child just before
                                    // it, at index - 1. Clearing sets the time to zero and the
                                    // date to null.
                                    if (contentField.DateTimeFormat != DateTimeFormat.Date)
                                    {
                                        if (ProcessGrid.Children[index] is CustomTimePicker timePicker)
                                        {
                                            timePicker.NullableTime = DateTime.MinValue.TimeOfDay;
                                        }

                                        if (ProcessGrid.Children[index - 1] is CustomDatePicker datePicker)
                                        {
                                            datePicker.NullableDate = null;
                                            datePicker.WasCleaned = true;
                                            // On UWP the text is hidden so the empty picker shows
                                            // nothing.
                                            if (Device.RuntimePlatform == Device.UWP)
                                            {
                                                datePicker.TextColor = Color.Transparent;
                                            }
                                        }

                                        numberScan++;
                                    }
                                    else
                                    {
                                        // For date-only fields the index is the date picker
                                        // itself.
                                        if (ProcessGrid.Children[index] is CustomDatePicker datePicker)
                                        {
                                            datePicker.NullableDate = null;
                                            datePicker.WasCleaned = true;
                                            if (Device.RuntimePlatform == Device.UWP)
                                            {
                                                datePicker.TextColor = Color.Transparent;
                                            }
                                        }
                                    }
                                }
                            };

                            ProcessGrid.Children.Add(buttonDateEntryClear, 1, row + 1);
                            // Counts the clear button.
                            numberScan++;
                        }
                        else
                        {
                            // No clear button is added, so the index already points at the last
                            // picker added above.
                        }
                    }

                    // Поле с галкой
                    if (dataType == DataType.Switch)
                    {
                        // The switch is on when its value parses to a positive number or to true,
                        // as with 1, "1.5" or "True". "0", "False", null or other text leave it
                        // off.
                        double dValue = 0;
                        bool bResult = false;
                        if (fieldValue != null)
                        {
                            double.TryParse(fieldValue.ToString(), out dValue);
                            bool.TryParse(fieldValue.ToString(), out bResult);
                        }

                        var customSwitchField = new CustomSwitch
                        {
                            Name = contentFieldName,
                            IsToggled = dValue > 0 || bResult,
                            Type = dataType,
                            IsVisible = contentField.VisibleOnEdit,
                            IsEnabled = contentField.Enabled,
                            DefaultValue = contentField.DefaultValue,
                            HorizontalOptions = LayoutOptions.EndAndExpand
                        };
                        // The switch goes in the caption's row, so it uses one row; row-- offsets
                        // the +2 below.
                        ProcessGrid.Children.Add(customSwitchField, 0, row);
                        numberScan++;
                        row--;
                    }

                    // Advances past the caption and control rows.
                    row += 2;
                }
            }

            // Adds one auto-height row per used row. A text field followed by a switch gives row
            // 3: rows 0-1 hold the text field and row 2 the switch.
            for (int r = 0; r < row; r++)
            {
                ProcessGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            }

            // The page's own busy flag is the last input of the OR.
            opacityMultiBinding.Bindings.Add(new Binding(nameof(Page.IsBusy), BindingMode.OneWay, source: ViewModel));
            LoadingIndicator.SetBinding(ExtendedActivityIndicator.IsRunningProperty,
                                        opacityMultiBinding.ProvideValue(LoadingIndicator));
        }

        /// <summary>
        /// Focusing a date picker marks it as no longer cleared and makes its text visible again.
        /// </summary>
        private void customDateFieldFocused(object sender, FocusEventArgs e)
        {
            if (sender is CustomDatePicker datePicker)
            {
                datePicker.WasCleaned = false;
                datePicker.TextColor = Color.Black;
            }
        }

        /// <summary>
        /// Numeric text may have at most Length - Precision digits before an optional "." or ","
        /// and at most Precision digits after it. Text entries are cut to Length.
        /// </summary>
        private static void customContentFieldTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!(sender is CustomEntry customEntry))
            {
                return;
            }

            string oldTextValue = e.OldTextValue;

            if (customEntry.Type == DataType.NumericEntry)
            {
                int precision = customEntry.Precision;
                // Allowed integer digits, at least 1 even when Length does not exceed Precision.
                int maxLength = customEntry.Length - precision;
                maxLength = maxLength > 0 ? maxLength : 1;
                // With Precision 0 no separator is allowed, so only whole numbers of up to
                // maxLength digits pass.
                string separator = precision > 0 ? @"[.,]" : String.Empty;
                // For example, Length 10 and Precision 2 give ^[0-9]{0,8}([.,][0-9]{0,2})?$:
                // "123,45" passes, while "123.456" and "1a" fail.
                string regexPattern = $@"^[0-9]{{0,{maxLength}}}({separator}[0-9]{{0,{precision}}})?$";
                // A match that runs longer than 250 ms throws RegexMatchTimeoutException.
                TimeSpan limit = TimeSpan.FromMilliseconds(250);

                // If the old text already broke the pattern, the new text is left alone. This also
                // ends the second event raised by a revert, whose old text is the rejected input.
                bool wasValid = Regex.IsMatch(oldTextValue, regexPattern, RegexOptions.IgnoreCase, limit);

                if (!wasValid)
                {
                    return;
                }

                bool isValid = Regex.IsMatch(e.NewTextValue, regexPattern, RegexOptions.IgnoreCase, limit);

                // Rejected input restores the previous text.
                customEntry.Text = isValid ? e.NewTextValue : oldTextValue;
            }

            if (customEntry.Type == DataType.TextEntry)
            {
                // Length 0 means no limit.
                if (customEntry.Length == 0)
                {
                    return;
                }

                if (customEntry.Text.Length <= customEntry.Length)
                {
                    return;
                }

                // With Length 5, pasting "abcdefg" leaves "abcde".
                customEntry.Text = e.NewTextValue.Substring(0, customEntry.Length);
            }
        }

        /// <summary>
        /// Помещает в поле подсказки ранее сохранённое значение.
        /// </summary>
        /// <param name="searchbar">Подсказка вводимого значения.</param>
        /// <param name="fieldName">Код поля, в которое подставлять значение.</param>
        private void initializeSearchBarValue(ContextHelpEntry searchbar, string fieldName)
        {
            // When a display text was saved for this field, the selected item is rebuilt from the
            // stored code in Content, and the text is shown without opening suggestions. Otherwise
            // any non-null stored Content value is queued and set as the text in OnLoaded.
            if ((ViewModel.AutoCompleteContent != null)
                && ViewModel.AutoCompleteContent.TryGetValue(fieldName, out object autoCompleteValue)
                && autoCompleteValue != null)
            {
                ViewModel.Content.TryGetValue(fieldName, out object value);

                if (value != null)
                {
                    // Only Code is set on the rebuilt item.
                    searchbar.SelectedItem = new AutoCompleteValue {Code = Convert.ToString(value)};
                }

                searchbar.SetTextWithoutSuggestions(Convert.ToString(autoCompleteValue));
            }
            else if (ViewModel.Content.TryGetValue(fieldName, out object oldValue) && oldValue != null)
            {
                _contextHelpEntriesToInitialize.Add((searchbar, Convert.ToString(oldValue)));
            }
        }

        /// <summary>
        /// Вызывается по изменению текста в поле подсказки.
        /// </summary>
        private void searchbarTextChanged(object sender, TextChangedEventArgs args)
        {
            // Only ContextHelpEntry senders are handled.
            if (!(sender is ContextHelpEntry searchEntryDetail))
            {
                return;
            }

            // Copies the new text onto the entry's Text property.
            searchEntryDetail.Text = args.NewTextValue;

            // When the selected item is a suggestion, its code is recorded in ContentProcessHelp
            // under the control name, which is the upper-case field key. ContentProcessHelp is the
            // same map passed as ContentItem to each context-help view model.
            switch (searchEntryDetail.SelectedItem)
            {
                case AutoCompleteValue suggestion:
                    ViewModel.ContentProcessHelp[searchEntryDetail.ControlName] = suggestion.Code;
                    break;
            }
        }

        /// <summary>
        /// Помещает в поля ввода документа значения по-умолчанию для данной структуры, если нет сохраненных ранее.
        /// </summary>
        /// <param name="processViewModel">Модель вида документа.</param>
        /// <param name="fieldName">Код поля, в которое подставлять значение.</param>
        /// <param name="type">Тип поля ввода в документе.</param>
        /// <param name="fieldValue">Ссылка на переменную, в которой будет помещено значение для данного поля.</param>
        private void getContentFieldValue(ProcessViewModel processViewModel, string fieldName, DataType type, out object fieldValue)
        {
            // Content is created if missing so that a default can be stored in it.
            if (processViewModel.Content == null)
            {
                processViewModel.Content = new ObservableDictionary<string, dynamic>();
            }

            // Get actual old value
            if (processViewModel.Content.TryGetValue(fieldName.ToUpper(), out object oldValue))
            {
                // Stored dates are parsed. A value whose time is zero is returned as parsed; any
                // other time goes through ToLocalTime, which treats a value of unspecified kind as
                // UTC. Text that does not parse gives null.
                if (type == DataType.DatePicker)
                {
                    DateTime? value = (DateTime.TryParse(oldValue?.ToString(), out DateTime d) ? new DateTime?(d) : null);
                    var minDateTime = new TimeSpan(0, 0, 0);
                    fieldValue = value == null ? null : (d.TimeOfDay == minDateTime ? value : d.ToLocalTime());
                }
                else
                {
                    fieldValue = oldValue;
                }

                return;
            }

            // Or set default
            fieldValue = getContentFieldDefaultValue(type);
            processViewModel.Content[fieldName] = fieldValue;
        }

        /// <summary>
        /// Starts from copies of Content and AutoCompleteContent and overwrites entries from each
        /// date picker, entry, switch and context-help entry in grid order; time pickers are read
        /// only through their date picker. With saveContent true, a missing required value or an
        /// unpicked suggestion shows a message and returns null, and success writes both maps back
        /// to the view model. With false, empty required fields are skipped, unpicked text is
        /// stored as empty, and the view model is unchanged.
        /// </summary>
        private Process actualizeFields(Grid grid, bool saveContent)
        {
            // prepare dictionary for creatind Process instance
            var d = new ObservableDictionary<string, object>();

            // Fields without an enabled control keep the value already stored here.
            foreach (var kvp in ViewModel.Content)
            {
                d[kvp.Key] = kvp.Value;
            }

            // Starts as a copy of the saved display texts of autocomplete fields.
            var autoCompleteDictionary = new Dictionary<dynamic, dynamic>();
            if (ViewModel.AutoCompleteContent != null)
            {
                foreach (var kvp in ViewModel.AutoCompleteContent)
                {
                    autoCompleteDictionary[kvp.Key] = kvp.Value;
                }
            }

            foreach (Xamarin.Forms.View controlGrid in grid.Children.ToList())
            {
            	if (controlGrid is CustomDatePicker customDateField)
                {
                    // Нужно ли запоминать значения для следующего документа
                    string fieldName = string.IsNullOrWhiteSpace(customDateField.Name) ? string.Empty : customDateField.Name;
                    // The date is later combined with the time of the paired picker.
                    DateTime? fieldTimeValue = customDateField.NullableDate;

                    if (fieldTimeValue.HasValue)
                    {
                        // The matching time picker is found by name. It is named "Time_" plus the
                        // date field's name, so an exact name match finds it.
                        TimeSpan? fieldHoursMinutesValue = (grid.Children.FirstOrDefault(c => c is CustomTimePicker pickerTime
                                                               && pickerTime.Name == "Time_" + fieldName) as CustomTimePicker)?.NullableTime;

                        // A date with a time picker at 14:30 becomes that date at 14:30; without a
                        // time picker, the date keeps its own time.
                        if (fieldHoursMinutesValue != null)
                        {
                            DateTime dt = fieldTimeValue.Value;
                            dt = dt.Date;
                            fieldTimeValue = dt.Add(fieldHoursMinutesValue.Value);
                        }
                    }

                    // This check runs only when the last save found a network. A Date equal to
                    // DateTime.MinValue counts as empty.
                    if (customDateField.IsRequired
                        && customDateField.Date == DateTime.MinValue
                        && _connectionStatus)
                    {
                        // A null default converts to DateTime.MinValue and therefore counts as no
                        // default.
                        if (Convert.ToDateTime(customDateField.DefaultValue) != DateTime.MinValue)
                        {
                            fieldTimeValue = Convert.ToDateTime(customDateField.DefaultValue);
                        }
                        else
                        {
                            if (saveContent)
                            {
                                UserDialogs.Instance.ShowError(String.Format(WmsResources.RequiredField, fieldName));
                                return null;
                            }

                            // Without saving, an empty required date is skipped and its stored
                            // value is kept.
                            continue;
                        }
                    }

                    // Unnamed pickers are not written.
                    if (string.IsNullOrWhiteSpace(fieldName))
                    {
                        continue;
                    }

                    // The remembered value is the picker's date without the merged time.
                    tryRememberField(fieldName, customDateField.Date);

                    // Only enabled fields are written, and the lookup uses the upper-case field
                    // key.
                    ViewModel.ContentFields.TryGetValue(fieldName, out ContentField contentField);
                    if (contentField?.Enabled == true)
                    {
                        d[fieldName] = fieldTimeValue;
                    }
                }

            	if (controlGrid is CustomEntry customEntry)
                {
                    string fieldValue = customEntry.Text;
                    // The caption serves as the field label in the error message.
                    string placeholder = string.IsNullOrWhiteSpace(customEntry.Placeholder) ? string.Empty : customEntry.Placeholder;
                    string fieldName = customEntry.Name;

                    // Empty or whitespace required text falls back to the default value's string
                    // form when that is not empty.
                    if (customEntry.IsRequired && string.IsNullOrWhiteSpace(fieldValue) && _connectionStatus)
                    {
                        string defaultValue = Convert.ToString(customEntry.DefaultValue);

                        if (!string.IsNullOrEmpty(defaultValue))
                        {
                            fieldValue = defaultValue;
                        }
                        else
                        {
                            if (saveContent)
                            {
                                UserDialogs.Instance.ShowError(String.Format(WmsResources.RequiredField, placeholder));
                                return null;
                            }

                            continue;
                        }
                    }

                    // The value is remembered even when the field is disabled and not written
                    // below.
                    tryRememberField(fieldName, fieldValue);

                    ViewModel.ContentFields.TryGetValue(customEntry.Name, out ContentField contentField);
                    if (contentField?.Enabled == true)
                    {
                        d[fieldName] = fieldValue;
                    }
                }

            	// Switches have no required check; their bool is stored as is.
            	if (controlGrid is CustomSwitch customSwitch)
                {
                    string fieldName = customSwitch.Name;
                    bool fieldValue = customSwitch.IsToggled;

                    tryRememberField(fieldName, fieldValue);

                    ViewModel.ContentFields.TryGetValue(fieldName, out ContentField contentField);
                    if (contentField?.Enabled == true)
                    {
                        d[fieldName] = fieldValue;
                    }
                }

            	if (controlGrid is ContextHelpEntry searchbar)
                {
                    // Default used for an empty required entry when no suggestion is picked.
                    string valueIfRequired = string.Empty;
                    if (searchbar.IsRequired && string.IsNullOrWhiteSpace(searchbar.Text) && _connectionStatus)
                    {
                        string defaultValue = Convert.ToString(searchbar.DefaultValue);
                        if (!string.IsNullOrEmpty(defaultValue))
                        {
                            valueIfRequired = defaultValue;
                        }
                        else
                        {
                            if (saveContent)
                            {
                                UserDialogs.Instance.ShowError(String.Format(WmsResources.RequiredField, searchbar.Caption));
                                return null;
                            }

                            continue;
                        }
                    }

                    // A picked suggestion stores its code in content, while the display text goes
                    // to the autocomplete map below.
                    var suggestion = searchbar.SelectedItem as AutoCompleteValue;

                    string fieldName = searchbar.ControlName;
                    if (suggestion != null)
                    {
                        string value = suggestion.Code;

                        d[fieldName] = value;
                    }
                    else
                    {
                        // Text that was typed but not picked from the list blocks saving and moves
                        // focus to the entry.
                        if (saveContent && !string.IsNullOrEmpty(searchbar.Text))
                        {
                            searchbar.Focus();
                            UserDialogs.Instance.Toast(WmsResources.YouMustSelectValueFromList, null);
                            return null;
                        }

                        // Otherwise the value is the default for a required empty entry, else
                        // null.
                        object emptyValue = (searchbar.IsRequired && !string.IsNullOrEmpty(valueIfRequired)
                                                ? valueIfRequired
                                                : null);
                        d[fieldName] = emptyValue;
                    }

                    // The display text is recorded only when the view model already keeps such a
                    // map.
                    if (ViewModel.AutoCompleteContent != null)
                    {
                        autoCompleteDictionary[fieldName] = searchbar.Text;
                    }
                }
            }

            // Only a save changes the view model; calls through GetProcess leave it as it was.
            if (saveContent)
            {
                ViewModel.Content = d;
                ViewModel.AutoCompleteContent = autoCompleteDictionary;
            }

            // Other properties are copied from the view model; Content and AutoCompleteContent are
            // the collected maps.
            return new Process
            {
                Id = ViewModel.Id,
                Items = ViewModel.Items,
                QrCode = ViewModel.QrCode,
                TimeStamp = ViewModel.Time,
                Type = ViewModel.Type,
                Description = ViewModel.Description,
                DescriptionInGrid = ViewModel.DescriptionInGrid,
                Content = d,
                StripHexColor = ViewModel.StripHexColor,
                Title = ViewModel.Title,
                AutoCompleteContent = autoCompleteDictionary
            };
        }

        /// <summary>
        /// Empty value per control kind: 0 for numbers, false for switches, DateTime.MinValue for
        /// dates, and an empty string for text-like kinds and anything else.
        /// </summary>
        private object getContentFieldDefaultValue(DataType type)
        {
            switch (type)
            {
                case DataType.NumericEntry:
                    return 0;
                case DataType.TextEntry:
                case DataType.AutoComplete:
                    return string.Empty;
                case DataType.DatePicker:
                    return DateTime.MinValue;
                case DataType.Switch:
                    return false;
                case DataType.Default:
                case DataType.Expression:
                    return string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Restores Pan mode, in which the window is moved instead of resized when the keyboard
        /// opens.
        /// </summary>
        protected override void OnDisappearing()
        {
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(
                Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>(),
                Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Pan);
            base.OnDisappearing();
        }
    }
}
