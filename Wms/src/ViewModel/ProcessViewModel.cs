/*
 * Wraps one Model.Process as a bindable list entry. The constructors copy the process fields into
 * properties that raise change notifications through SetPropertyChanged. Several setters and
 * getters derive display state: background colour from selection, check image from the checked
 * flag, sync icon and button from network and sync state, and button text and icon from the edit
 * mode. MenuActions builds the context-menu label-to-code map from AccessParams, IsReadOnly,
 * OpenType, ProcessItemProperties and Methods on first read, so those must be assigned before the
 * menu is first shown. User gestures do not act directly; the commands publish MessagingCenter
 * messages with this instance as sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Wms.Helpers.Settings;
using Wms.Model;
using Wms.Tools;
using Messages = Wms.Tools.Messages;
using Xamarin.Forms;
using Common.Core;
using Common.Core.Tools;
using Common.Core.ViewModel;
using Belralio.Model;
using Wms.Resources;

namespace Wms.ViewModel
{
    public class ProcessViewModel : BaseViewModel, ITimeEntity, IItem
    {
        /// <summary>
        /// Shared by every instance; IsSelected switches BackgroundColor between these two colours.
        /// </summary>
        private readonly static Color _selectedColor = Color.MediumAquamarine;
        private readonly static Color _unselectedColor = Color.Transparent;

        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                SetPropertyChanged(ref _backgroundColor, value);
            }
        }

        /// <summary>
        /// The setter stores the flag without its own change notification; only BackgroundColor
        /// raises one, via its setter.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                BackgroundColor = value ? _selectedColor : _unselectedColor;
            }
        }
        private bool _isSelected;

        /// <summary>
        /// Chooses what a tap does: OpenProcess and MenuActions treat 0 and 1 differently, as
        /// commented there.
        /// </summary>
        public int OpenType
        {
            get
            {
                return _openType;
            }
            set { SetPropertyChanged(ref _openType, value); }
        }
        private int _openType;

        public string Id
        {
            get
            {
                return _id;
            }
            set { SetPropertyChanged(ref _id, value); }
        }
        private string _id;

        //В нее можно положить ключ для дальнейшей идентификации, будучи не уверенным, что id будет заполнен.
        public string KeyValue { get; set; }

        public string Description
        {
            get
            {
                return _description;
            }
            set { SetPropertyChanged(ref _description, value); }
        }
        private string _description;

        /// <summary>
        /// Cells laid out by row and column; GetFieldByRowAndColumn reads from this list.
        /// </summary>
        public List<FieldDescriptionInGrid> DescriptionInGrid
        {
            get
            {
                return _descriptionInGrid;
            }
            set { SetPropertyChanged(ref _descriptionInGrid, value); }
        }
        private List<FieldDescriptionInGrid> _descriptionInGrid;

        public string Type
        {
            get
            {
                return _type;
            }
            set { SetPropertyChanged(ref _type, value); }
        }
        private string _type;
        /// <summary>
        /// A public field, not a property, so assigning it raises no change notification.
        /// </summary>
        public Dictionary<string, string> TabImages = new Dictionary<string, string>();

        public Dictionary<string, object> AdditionalKeys { get; set; }

        public string QrCode
        {
            get
            {
                return _qrCode;
            }
            set { SetPropertyChanged(ref _qrCode, value); }
        }
        private string _qrCode;

        public string StripHexColor
        {
            get
            {
                return _stripHexColor;
            }
            set { SetPropertyChanged(ref _stripHexColor, value); }
        }
        private string _stripHexColor;

        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set { SetPropertyChanged(ref _searchText, value); }
        }
        private string _searchText;

        public List<Model.Item> Items
        {
            get
            {
                return _items;
            }
            set { SetPropertyChanged(ref _items, value); }
        }
        private List<Model.Item> _items;

        public ObservableCollectionFast<ItemViewModel> ItemCollection
        {
            get { return _itemCollection; }
            set { SetPropertyChanged(ref _itemCollection, value); }
        }
        private ObservableCollectionFast<ItemViewModel> _itemCollection = new ObservableCollectionFast<ItemViewModel>();

        /// <summary>
        /// Falls back to an empty dictionary in the one-argument constructor when the process has
        /// no content.
        /// </summary>
        public ObservableDictionary<string, object> Content
        {
            get
            {
                return _content;
            }
            set { SetPropertyChanged(ref _content, value); }
        }
        private ObservableDictionary<string, object> _content = new ObservableDictionary<string, object>();

        public Dictionary<object, object> AutoCompleteContent
        {
            get
            {
                return _autoCompleteContent;
            }
            set { SetPropertyChanged(ref _autoCompleteContent, value); }
        }
        private Dictionary<object, object> _autoCompleteContent = new Dictionary<object, object>();

        /// <summary>
        /// Keys are the upper-cased alias or code of each field, as built in the two-argument
        /// constructor.
        /// </summary>
        public Dictionary<string, ContentField> ContentFields
        {
            get { return _contentFields; }
            set
            {
                SetPropertyChanged(ref _contentFields, value);
            }
        }
        private Dictionary<string, ContentField> _contentFields = new Dictionary<string, ContentField>();

        public AccessParams AccessParams
        {
            get
            {
                return _accessParams;
            }
            set { SetPropertyChanged(ref _accessParams, value); }
        }

        private Dictionary<string, string> _menuActions = new Dictionary<string, string>();
        /// <summary>
        /// Keys are the labels shown to the user and values are the action codes the handler
        /// receives. For example, with OpenType 1, no item properties, CanEdit and CanDelete set
        /// and the network reachable, the result is Edit→"Edit" and Delete→"Delete", plus each
        /// method's name→code.
        /// </summary>
        public Dictionary<string, string> MenuActions
        {
            get
            {
                // Once filled, the map is cached and later changes to access, network or methods
                // are not reflected. An empty map is rebuilt on each read, and with AccessParams
                // null it stays empty.
                if (_menuActions.Any() || AccessParams == null)
                {
                    return _menuActions;
                }

                // Read-only processes get no edit, delete or attachment actions. Viewing
                // attachments and the methods below stay available.
                if (!IsReadOnly)
                {
                    if (OpenType == 1)
                    {
                        // Without item properties there are no positions to open, so OpenType 1
                        // offers editing instead, matching OpenProcess.
                        if (ProcessItemProperties == null || ProcessItemProperties.Count == 0)
                        {
                            _menuActions.Add(WmsResources.Edit, "Edit");
                        }
                        else
                        {
                            _menuActions.Add(WmsResources.OpenPositions, "OpenPositions");
                        }
                    }

                    // The key check keeps Edit from being added twice when the OpenType 1 branch
                    // above has already added it.
                    if (AccessParams.CanEdit && !_menuActions.ContainsKey(WmsResources.Edit))
                    {
                        _menuActions.Add(WmsResources.Edit, "Edit");
                    }

                    if (AccessParams.CanDelete)
                    {
                        _menuActions.Add(WmsResources.Delete, "Delete");
                    }

                    // Attaching a photo needs the network, so both photo actions are offered only
                    // while reachable.
                    if (AccessParams.CanAddAttachment && ApplicationBase.IsNetworkReachable)
                    {
                        _menuActions.Add(WmsResources.AddPhoto, "AddPhoto");
                        _menuActions.Add(WmsResources.AttachImageFromGallery, "ChoosePhoto");
                    }
                }

                if (AccessParams.CanViewAttachment && ApplicationBase.IsNetworkReachable)
                {
                    _menuActions.Add(WmsResources.ViewAttachments, "ViewAttachment");
                }

                if (Methods.Any() && ApplicationBase.IsNetworkReachable)
                {
                    // Methods marked for multi-choice are left out of the single-item menu and
                    // shown in SortOrder order.
                    var methodsSortByOrder =
                        Methods.Where(m => (!m.AvailableInMultiChoice)).OrderBy(m => m.SortOrder);

                    foreach (var method in methodsSortByOrder)
                    {
                        // A method whose name matches a label already in the map is skipped rather
                        // than replacing it.
                        if (!_menuActions.ContainsKey(method.Name))
                        {
                            _menuActions.Add(method.Name, method.Code);
                        }
                    }
                }

                return _menuActions;
            }
        }

        public List<Method> Methods
        {
            get { return _method; }
            set { SetPropertyChanged(ref _method, value); }
        }

        /// <summary>
        /// Any assignment also clears IsChecked, which in turn resets CheckImage to the empty
        /// circle.
        /// </summary>
        public bool ShowMultiChoiceButton
        {
            get { return _showMultiChoiceButton; }
            set
            {
                SetPropertyChanged(ref _showMultiChoiceButton, value);
                IsChecked = false;
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                SetPropertyChanged(ref _isChecked, value);
                // The image follows the flag, so bindings only need IsChecked to be changed.
                CheckImage = IsChecked ? "ok_green.png" : "empty_circle.png";
            }
        }

        public string CheckImage
        {
            // Before the first assignment the getter still yields the empty circle, so the image
            // is never blank.
            get { return string.IsNullOrWhiteSpace(_checkImage) ? "empty_circle.png" : _checkImage; }
            set { SetPropertyChanged(ref _checkImage, value); }
        }

        public bool MoreButtonVisible
        {
            get
            {
                // Reading this fills the MenuActions cache as a side effect. A value passed to the
                // setter is overwritten on the next read.
                _moreButtonVisible = MenuActions.Any();

                return _moreButtonVisible;
            }
            set { SetPropertyChanged(ref _moreButtonVisible, value); }
        }

        public bool IsSync
        {
            get
            {
                return _isSync;
            }
            set
            {
                SetPropertyChanged(ref _isSync, value);
            }
        }

        public bool SyncButtonVisible
        {
            get
            {
                // The button is hidden only when the network is reachable and the process is
                // already synced.
                _syncButtonVisible = !ApplicationBase.IsNetworkReachable || !IsSync;

                return _syncButtonVisible;
            }
            set { SetPropertyChanged(ref _syncButtonVisible, value); }
        }

        public ImageSource SyncImageChoice
        {
            // Offline, the icon is green for synced and grey otherwise. Online and not synced it
            // is grey. Online and synced, it returns whatever was last stored by the setter or an
            // earlier read.
            get
            {
                if (!ApplicationBase.IsNetworkReachable)
                {
                    _syncImageChoice = IsSync ? "sync_green.png" : "sync_grey.png";
                }
                else if (!IsSync)
                {
                    _syncImageChoice = "sync_grey.png";
                }

                return _syncImageChoice;
            }
            set { SetPropertyChanged(ref _syncImageChoice, value); }
        }

        public Process Process { get; set; }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set { SetPropertyChanged(ref _isReadOnly, value); }
        }

        public bool CanReserve
        {
            get { return _canReserve; }
            set { SetPropertyChanged(ref _canReserve, value); }
        }

        public bool CanScanQr
        {
            get { return _canScanQr; }
            set { SetPropertyChanged(ref _canScanQr, value); }
        }

        public bool InputQr
        {
            get { return _inputQr; }
            set { SetPropertyChanged(ref _inputQr, value); }
        }

        public DateTime Time
        {
            get { return _time; }
            set { SetPropertyChanged(ref _time, value); }
        }
        public enum Direction
        {
            Forward = 0,
            BackWard = 1
        }

        /// <summary>
        /// Besides storing the mode, the setter picks the button label and icon. Any mode other
        /// than the three listed leaves the previous text and icon unchanged.
        /// </summary>
        public EditMode EditMode
        {
            get { return _editMode; }
            set
            {
                SetPropertyChanged(ref _editMode, value);

                switch (EditMode)
                {
                    case EditMode.Add:
                        EditButtonText = WmsResources.AddDocument;
                        // UWP gets a save icon and other platforms a check-mark icon for the same
                        // action.
                        EditIconName = Device.RuntimePlatform == Device.UWP ? "ic_save_white.png" : "accept_white.png";
                        break;
                    case EditMode.Edit:
                        EditButtonText = WmsResources.SaveDocument;
                        EditIconName = Device.RuntimePlatform == Device.UWP ? "ic_save_white.png" : "accept_white.png";
                        break;
                    case EditMode.Delete:
                        EditButtonText = WmsResources.DeleteDocument;
                        EditIconName = "cancel.png";
                        break;
                }
            }
        }

        public Dictionary<string, ProcessItemProperties> ProcessItemProperties
        {
            get { return _processItemProperties; }
            set { SetPropertyChanged(ref _processItemProperties, value); }
        }

        public Dictionary<string, object> ContentProcessHelp { get; set; }

        public string EditButtonText
        {
            get { return _editButtonText; }
            set { SetPropertyChanged(ref _editButtonText, value); }
        }

        public string EditIconName
        {
            get { return _editIconName; }
            set { SetPropertyChanged(ref _editIconName, value); }
        }

        /// <summary>
        /// Commands are created on first access and cached in their fields, so every binding gets
        /// the same instance.
        /// </summary>
        public Command OpenProcess => _openProcess ?? (_openProcess = new Command(openProcess =>
                                          {
                                              // With no item properties the only meaningful action
                                              // is editing. Otherwise OpenType 0 opens the
                                              // positions and any other value edits.
                                              if (ProcessItemProperties == null || ProcessItemProperties.Count == 0)
                                              {
                                                  MessagingCenter.Send(this, Messages.EditProcess);
                                              }
                                              else
                                              {
                                                   MessagingCenter.Send(
                                                      this,
                                                      OpenType == 0
                                                          ? Messages.OpenProcess
                                                          : Messages.EditProcess);
                                              }
                                          }));


        /// <summary>
        /// The message asks the page to switch into multi-selection mode, with this entry as
        /// sender.
        /// </summary>
        public Command LongPressedCommand => _longPressedCommand ?? (_longPressedCommand = new Command(
                                                 longPressedCommand =>
                                                 {
                                                     MessagingCenter.Send(
                                                         this, Messages.MultiSelectionModeState);
                                                 }));

        public Command CheckAllPositions => _checkAllPositions ?? (_checkAllPositions = new Command(
            () =>
            {
                MessagingCenter.Send(
                    this, Messages.CheckAllPositions);
            }));

        public Command CheckPosition => _checkPosition ?? (_checkPosition = new Command(
                                            checkPosition =>
                                            {
                                                MessagingCenter.Send(
                                                    this, Messages.CheckPosition);
                                            }));

        public Command MoreOptions => _moreOptions ?? (_moreOptions = new Command(
                                          moreOptions =>
                                          {
                                              MessagingCenter.Send(
                                                  this, Messages.MoreProcessOptions);
                                          }));

        /// <summary>
        /// The first argument is the column and the second the row. Texts of every cell at that
        /// position are joined, so "A" and "B" at column 1, row 0 give "A&lt;br&gt;&lt;/br&gt;B".
        /// No match gives an empty string, and a null DescriptionInGrid makes the LINQ call throw
        /// ArgumentNullException.
        /// </summary>
        public string GetFieldByRowAndColumn (int columnIndex, int rowIndex)
        {
            var content = DescriptionInGrid.Where(desc => desc.ColumnIndex == columnIndex && desc.RowIndex == rowIndex)
                                  .Select(field => field.Text)
                                  .ToList();
            if (!content.Any())
            {
                return String.Empty;
            }
            return string.Join("<br></br>", content);
        }


        /// <summary>
        /// Starts transparent so a new entry looks unselected before IsSelected is ever set.
        /// </summary>
        private Color _backgroundColor = _unselectedColor;
        private bool _showMultiChoiceButton;
        private bool _isChecked;
        private string _checkImage;
        private bool _moreButtonVisible;
        /// <summary>
        /// Starts empty, which lets MenuActions call Any() even if no methods are assigned.
        /// </summary>
        private List<Method> _method = new List<Method>();
        private bool _isSync;
        private bool _syncButtonVisible;
        private ImageSource _syncImageChoice;
        private bool _isReadOnly;
        private bool _canReserve;
        private bool _canScanQr;
        private bool _inputQr;
        private DateTime _time;
        private EditMode _editMode;
        private Dictionary<string, ProcessItemProperties> _processItemProperties = new Dictionary<string, ProcessItemProperties>();
        private string _editButtonText;
        private string _editIconName;
        private AccessParams _accessParams;
        private Command _openProcess;
        private Command _longPressedCommand;
        private Command _checkAllPositions;
        private Command _checkPosition;
        private Command _moreOptions;

        /// <summary>
        /// Chains to the one-argument constructor first, then applies the access rights, fields and
        /// methods that MenuActions and the field lookups depend on.
        /// </summary>
        public ProcessViewModel(Model.Process process, ProcessProperties properties) : this(process)
        {
            AccessParams = properties.AccessParams;
            // A field keyed by its alias when one is set, otherwise by its code, both upper-cased.
            // Alias "Amount" gives "AMOUNT", while an empty alias with code "qty" gives "QTY". Two
            // fields mapping to the same key make ToDictionary throw ArgumentException.
            ContentFields = properties.Fields.ToDictionary(f => string.IsNullOrEmpty(f.FieldsAlias) ? f.Code.ToUpper() : f.FieldsAlias.ToUpper(), f => f);
            Methods = properties.Methods;
            CanReserve = properties.CanReserve;
            CanScanQr = properties.CanScanQr;
            InputQr = properties.InputQr;
            // Setting this also clears IsChecked, so every entry starts unchecked whatever the
            // default state.
            ShowMultiChoiceButton = properties.AccessParams.DefaultMultiChoiceEnableState;
            IsReadOnly = process.IsReadOnly;
            IsSync = process.IsSync;
        }

        /// <summary>
        /// Copies the process data only. AccessParams stays null, so MenuActions is empty until
        /// access rights are assigned.
        /// </summary>
        public ProcessViewModel(Model.Process process) 
        {
            Id = process.Id;
            Description = process.Description;
            DescriptionInGrid = process.DescriptionInGrid;
            Type = process.Type;
            QrCode = process.QrCode;
            // A missing or blank strip colour falls back to white so the colour strip always has a
            // value.
            StripHexColor = string.IsNullOrWhiteSpace(process.StripHexColor) ? "#FFFFFF" : process.StripHexColor;
            Items = process.Items;
            Content = process.Content ?? new ObservableDictionary<string, object>();
            AutoCompleteContent = process.AutoCompleteContent;
            IsReadOnly = process.IsReadOnly;
            IsSync = process.IsSync;
            Time = process.TimeStamp;
            Title = process.Title;
            KeyValue = process.KeyValue;
            Process = process;
            // ToDictionary builds a new dictionary from the content pairs, so later changes to
            // Content do not alter it. With no content it is empty rather than null.
            ContentProcessHelp = process.Content?.ToDictionary(e => e.Key, e => e.Value) ?? new Dictionary<string, object>();
            AdditionalKeys = process.AdditionalKeys;
        }

        /// <summary>
        /// Leaves every property at its field default: empty collections, null AccessParams and
        /// transparent background.
        /// </summary>
        public ProcessViewModel()
        {
        }
    }
}
