/*
 * Presents one Item as a list row. The constructors copy the item's fields into change-notifying
 * properties, and the ProcessItemProperties overload adds field descriptions, access rights, QR
 * options and methods. Access rights and methods feed the lazily built MenuActions map, which in
 * turn decides MoreButtonVisible. IsSync and network reachability decide the sync button and its
 * image. EditMode, IsChecked and IsSelected each drive derived display values: the button caption
 * and icon, the check image and the background colour. The commands do not act on gestures
 * themselves; each publishes a MessagingCenter message with this view model as sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common.Core;
using Common.Core.ViewModel;
using Belralio.Model;
using static Wms.Helpers.Settings;
using Wms.Model;
using Wms.Resources;
using Xamarin.Forms;
using Common.Core.Tools;
using Newtonsoft.Json.Linq;
using Text = Wms.Resources.WmsResources;

namespace Wms.ViewModel
{
	public class ItemViewModel : BaseViewModel, ITimeEntity, IItem
	{
	    int _level;

		/// <summary>
		/// Nesting depth of the row. OpenItem uses Level + 1 to build the message name for the next
		/// level of children.
		/// </summary>
		public int Level 
		{ 
			get { return _level; }
			set { SetPropertyChanged(ref _level, value); }
		}

        /// <summary>
        /// Background for a selected row. IsSelected switches BackgroundColor between this colour
        /// and the transparent unselected colour.
        /// </summary>
        private static readonly Color _selectedColor = Color.MediumAquamarine;
        private static readonly Color _unselectedColor = Color.Transparent;
        private Color _backgroundColor = _unselectedColor;

        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set { SetPropertyChanged(ref _backgroundColor, value); }
        }

        bool _isSync;

        public bool IsSync
        {
            get { return _isSync; }
            set { SetPropertyChanged(ref _isSync, value); }
        }

		private string _qrCode;

		public string QrCode
		{
			get { return _qrCode; }
			set { SetPropertyChanged(ref _qrCode, value); }
		}

		bool _isSelected;

		public bool IsSelected
		{
			get { return _isSelected; }
			set 
			{ 
				// The flag is stored without a change notification. Bindings see the change
				// through BackgroundColor, whose setter does notify.
				_isSelected = value;
                BackgroundColor = value ? _selectedColor : _unselectedColor;
            }
		}

		string _id;

		public string Id 
		{ 
			get { return _id; }
			set { SetPropertyChanged(ref _id, value); }
		}

		string _documentId;

		public string DocumentId 
		{ 
			get { return _documentId; }
			set { SetPropertyChanged(ref _documentId, value); }
		}

		Dictionary<string, object> _additionalKeys;

		public Dictionary<string, object> AdditionalKeys 
		{ 
			get { return _additionalKeys; }
			set { SetPropertyChanged(ref _additionalKeys, value); }
		}
			
		string _description;

		public string Description 
		{ 
			get { return _description; }
			set { SetPropertyChanged(ref _description, value); }
		}

        private List<FieldDescriptionInGrid> _descriptionInGrid;

        public List<FieldDescriptionInGrid> DescriptionInGrid
		{ 
			get { return _descriptionInGrid; }
			set { SetPropertyChanged(ref _descriptionInGrid, value); }
		}

		string _type;

		public string Type 
		{ 
			get { return _type; }
			set { SetPropertyChanged(ref _type, value); }
		}

        string _processType;

        public string ProcessType 
        { 
            get { return _processType; }
            set { SetPropertyChanged(ref _processType, value); }
        }

        public string KeyValue { get; }

        public Item Item { get; set; }

        public Dictionary<string, object> ContentItemHelp { get; set; }

        string _parentItemId = string.Empty;

        public string ParentItemId { 
            get { return _parentItemId; }
            set { SetPropertyChanged(ref _parentItemId, value); }
        }

        public string ChildrenOpeningType { get; }
        public bool HasChildren { get; }
        private Dictionary<string, ContentField> _contentFields;

        public Dictionary<string, ContentField> ContentFields
        {
            get { return _contentFields; }
            set { SetPropertyChanged(ref _contentFields, value); }
        }

        private ObservableDictionary<string, object> _content = new ObservableDictionary<string, object>();

        /// <summary>
		/// Reloadable list items property
		/// </summary>
		public ObservableDictionary<string, object> Content
		{
			get
			{  
				return _content;
			}
			set
			{ 
				SetPropertyChanged(ref _content, value);
			}
		}

		private Dictionary<object, object> _autoCompleteContent = new Dictionary<object, object>();
		/// <summary>
		/// Reloadable list items property
		/// </summary>
		public Dictionary<object, object> AutoCompleteContent 
		{
			get { return _autoCompleteContent; }
			set	{ SetPropertyChanged(ref _autoCompleteContent, value); }
		}

	    private Dictionary<string, Dictionary<string, object>> _cellar = new Dictionary<string, Dictionary<string, object>>();

	    public Dictionary<string, Dictionary<string, object>> Cellar
	    {
	        get { return _cellar;
	        }
	        set { SetPropertyChanged(ref _cellar, value); }
	    }

	    private AccessParams _accessParams;
		
		public AccessParams AccessParams 
		{ 
			get { return _accessParams; }
		    set { SetPropertyChanged(ref _accessParams, value); }
		}

	    /// <summary>
	    /// Время терминала в момент построения объекта ItemPage.
	    /// </summary>
	    private DateTime _time;
	    /// <summary>
	    /// The constructor fills this from the item's TimeStamp.
	    /// </summary>
	    public DateTime Time
	    {
            get { return _time; }
	        set { SetPropertyChanged(ref _time, value); }
	    }

	    private Dictionary<string, string> _menuActions = new Dictionary<string, string>();
	    public Dictionary<string, string> MenuActions
	    {
	        get
	        {
	            // The map is built once and then cached: a non-empty map is returned as it is, and
	            // nothing is built while AccessParams is null. Keys are the localized captions
	            // shown in the menu, and values are the action codes.
	            if (_menuActions.Any() || AccessParams == null)
	            {
	                return _menuActions;
	            }
                // The open-children entry appears only when the item has children and no
                // ChildrenOpeningType is given.
                if (HasChildren && string.IsNullOrWhiteSpace(ChildrenOpeningType))
                {
                    _menuActions.Add(Text.OpenChildren, "OpenChildren");
                }
                // Edit, delete and attachment-adding entries are hidden for read-only rows.
                // Viewing attachments below depends only on CanViewAttachment.
                if (!IsReadOnly)
                {
                    if (AccessParams.CanEdit)
                    {
                        _menuActions.Add(Text.Edit, "Edit");
                    }
                    if (AccessParams.CanDelete)
                    {
                        _menuActions.Add(Text.Delete, "Delete");
                    }
                    if (AccessParams.CanAddAttachment)
                    {
                        _menuActions.Add(Text.AddPhoto, "AddPhoto");
                        _menuActions.Add(Text.AttachImageFromGallery, "ChoosePhoto");
                    }
                }

                if (AccessParams.CanViewAttachment)
	            {
	                _menuActions.Add(Text.ViewAttachments, "ViewAttachment");
	            }

	            if (Methods == null)
	            {
	                return _menuActions;
	            }

	            // Methods marked AvailableInMultiChoice are left out here. The rest are appended
	            // in SortOrder, and a method whose Name matches an existing caption is skipped, so
	            // the built-in entry is kept.
	            foreach (var method in Methods.Where(m => !m.AvailableInMultiChoice).OrderBy(m => m.SortOrder))
	            {
	                if (!_menuActions.ContainsKey(method.Name))
	                {
	                    _menuActions.Add(method.Name, method.Code);
	                }
	            }
	            return _menuActions;
	        }
	    }

        private List<Method> _method;
        public List<Method> Methods
        {
            get { return _method; }
            set { SetPropertyChanged(ref _method, value); }
        }

        bool _moreButtonVisible;
        public bool MoreButtonVisible
        {
            get
            {
                // The value is recomputed from MenuActions on every read, so the button shows
                // whenever the menu has at least one entry.
                _moreButtonVisible = MenuActions.Any();;
                return _moreButtonVisible;
            }
            set { SetPropertyChanged(ref _moreButtonVisible, value); }
        }

        bool _syncButtonVisible;
        public bool SyncButtonVisible
        {
            get
            {
                // The sync button shows when the network is unreachable or when the item has not
                // been synced.
                _syncButtonVisible = !ApplicationBase.IsNetworkReachable || IsSync == false;
                return _syncButtonVisible;
            }
            set { SetPropertyChanged(ref _syncButtonVisible, value); }
        }

        ImageSource _syncImageChoice;
        public ImageSource SyncImageChoice
        {
            get
            {
                // Offline, the image is green if synced and grey if not. Online and unsynced gives
                // grey. Online and synced runs neither branch, so the previously stored image is
                // returned, which is null until something sets it.
                if (!ApplicationBase.IsNetworkReachable)
                {
                    _syncImageChoice = IsSync ? "sync_green.png" : "sync_grey.png";
                }
                else if (IsSync == false)
                {
                    _syncImageChoice = "sync_grey.png";
                }

                return _syncImageChoice;
            }
            set { SetPropertyChanged(ref _syncImageChoice, value); }
        }

		/// <summary>
		/// True when the row may be edited or deleted.
		/// </summary>
		public bool ShowMoreButton => AccessParams.CanDelete || AccessParams.CanEdit;

		#region Banner

        private string _stripHexColor;

        /// <summary>
        /// Цвет флага
        /// </summary>
        public string StripHexColor
        {
            get
            {
                return _stripHexColor;
            }
            set
            {
                SetPropertyChanged(ref _stripHexColor, value);
            }
        }

        private string _title;

        public string Title
        {
            get { return _title; }
            set
            {
                SetPropertyChanged(ref _title, value);
            }
        }

        private bool _isReadOnly = false;

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                SetPropertyChanged(ref _isReadOnly, value);
            }
        }

        #endregion Banner

        bool _canScanQr;

        public bool CanScanQr
        {
            get { return _canScanQr; }
            set { SetPropertyChanged(ref _canScanQr, value); }
        }

        bool _inputQr;

        public bool InputQr
        {
            get { return _inputQr; }
            set { SetPropertyChanged(ref _inputQr, value); }
        }

        EditMode _editMode;
        public EditMode EditMode
        {
            get { return _editMode; }
            set
            {
                SetPropertyChanged(ref _editMode, value);
                // Each listed mode sets the action button caption and icon. On UWP the save icon
                // is ic_save_white.png, and elsewhere it is accept_white.png. Any other mode
                // leaves the previous caption and icon in place.
                switch (EditMode)
				{
				    case EditMode.Add:
				        EditButtonText = Text.AddPosition;
				        EditIconName = Device.RuntimePlatform == "UWP" ? "ic_save_white.png" : "accept_white.png";
                        break;
                    case EditMode.Edit:
                    case EditMode.MultiEdit:
                        EditButtonText = Text.EditPosition;
				        EditIconName = Device.RuntimePlatform == "UWP" ? "ic_save_white.png" : "accept_white.png";
                        break;
                    case EditMode.Delete:
				        EditButtonText = Text.DeletePosition;
                        EditIconName = "cancel.png";
                        break;
                }
            }
        }

        string _editButtonText;
        public string EditButtonText
        {
            get { return _editButtonText; }
            set { SetPropertyChanged(ref _editButtonText, value); }
        }

        string _editIconName;
        public string EditIconName
        {
            get { return _editIconName; }
            set { SetPropertyChanged(ref _editIconName, value); }
        }

        public bool ShowMultiChoiceButton
        {
            get { return _showMultiChoiceButton; }
            set
            {
                SetPropertyChanged(ref _showMultiChoiceButton, value);
                // Changing multi-choice visibility clears the check, which also resets CheckImage
                // to the empty circle.
                IsChecked = false;
            }
        }

        bool _showMultiChoiceButton;

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                SetPropertyChanged(ref _isChecked, value);
                // Keeps the check icon in step with the flag.
                CheckImage = IsChecked ? "ok_green.png" : "empty_circle.png";
            }
        }

        bool _isChecked;

        public string CheckImage
        {
            // Falls back to the empty circle while no image has been set, so a row shows it before
            // IsChecked is ever assigned.
            get { return string.IsNullOrWhiteSpace(_checkImage) ? "empty_circle.png" : _checkImage; }
            set { SetPropertyChanged(ref _checkImage, value); }
        }

        string _checkImage;
        private Command _openItem;

        public Command OpenItem
        {
            get
            {
                return _openItem ?? (_openItem = new Command(openItem =>
                {
                    // Rows whose children open with type "C" publish a level-specific message
                    // instead, so the message name carries the child level. For example, Level 0
                    // sends "OpenChildItems1". All other rows send the generic OpenItem message.
                    if (HasChildren && Common.Core.Tools.Text.CompareEx(ChildrenOpeningType, "C"))
                    {
                        var msg = $"OpenChildItems{Level + 1}";
                        MessagingCenter.Send(this, msg);
                    }
                    else
                    {
                        MessagingCenter.Send(this, Tools.Messages.OpenItem);
                    }
                }));
            }
        }

        private Command _moreOptions;

        public Command MoreOptions
		{
			get
			{
				return _moreOptions ?? (_moreOptions = new Command(moreOptions =>
                                                    {
                                                        MessagingCenter.Send(this, Tools.Messages.MoreItemOptions);
                                                    }));
			}
		}

        private Command _checkPosition;

        public Command CheckPosition
		{
			get
			{
				return _checkPosition ?? (_checkPosition = new Command(checkPosition =>
					{
                        // When CheckValid is off, the row toggles its own check without sending
                        // anything. Otherwise IsChecked is not changed here, and the CheckPosition
                        // message is sent instead.
                        if (!AccessParams.CheckValid)
                        {
                            IsChecked = !IsChecked;
                            return;
                        }
                        MessagingCenter.Send(this, Tools.Messages.CheckPosition);
                    }));
			}
		}
       
        private Command _longPressedCommand;

        public Command LongPressedCommand
		{
			get
			{
				// A long press asks subscribers to change multi-selection mode; this view model
				// keeps no mode state of its own.
				return _longPressedCommand ?? (_longPressedCommand = new Command(longPressedCommand =>
				{
                    MessagingCenter.Send(this, Tools.Messages.MultiSelectionModeState);
                }));
			}
		}

        private Command _checkAllPositions;
        public Command CheckAllPositions
        {
            get
            {
                return _checkAllPositions ?? (_checkAllPositions = new Command(() =>
                {
                    MessagingCenter.Send(this, Tools.Messages.CheckAllPositions);
                }));
			}
		}

        public enum Direction
        {
            Forward,
            BackWard
        }
        
		public ItemViewModel()
		{
			
		}

        public string GetFieldByRowAndColumn(int columnIndex, int rowIndex)
        {
            // Collects the Text of every grid description placed at the given cell; note that the
            // column index comes first. The texts are joined with an HTML line break: "A" and "B"
            // in one cell give "A<br></br>B", and an empty cell yields an empty string.
            var fields = DescriptionInGrid
                                .Where(desc => desc.ColumnIndex == columnIndex && desc.RowIndex == rowIndex)
                                .Select(field => field.Text).ToList();

            return fields.Any() ? string.Join("<br></br>", fields) : string.Empty;
        }

        /// <summary>
        /// EditMode is set after the item is copied, so its setter fills EditButtonText and
        /// EditIconName.
        /// </summary>
        public ItemViewModel(Item item, EditMode mode) : this(item)
        {
            EditMode = mode;
        }

        public ItemViewModel(Item item)
        {
			Id = item.Id;
            ParentItemId = item.ParentItemId;
			DocumentId = item.DocumentId;
			AdditionalKeys = item.AdditionalKeys;
			Title = item.Title;
            QrCode = item.QrCode;
			Description = item.Description;
			DescriptionInGrid = item.DescriptionInGrid;
			Type = item.Type;
			Content = item.Content;
			AutoCompleteContent = item.AutoCompleteContent;
			// A blank strip colour defaults to white.
			StripHexColor = string.IsNullOrWhiteSpace(item.StripHexColor) ? "#FFFFFF" : item.StripHexColor;
            KeyValue = item.KeyValue;
            ProcessType = item.ProcessType;
            Item = item;
            // A separate dictionary copy of the content, so adding or removing keys in Content
            // later does not alter it. A null content gives an empty dictionary.
            ContentItemHelp = item.Content?.ToDictionary(e => e.Key, e => e.Value) ?? new Dictionary<string, object>();
		    HasChildren = item.HasChildren;
            ChildrenOpeningType = item.ChildrenOpeningType;
            Time = item.TimeStamp;
            IsSync = item.IsSync;
        }

        public ItemViewModel(Item item, ProcessItemProperties  properties) : this(item)
        {
            var access = properties.AccessParams;
            // Fields are keyed by the upper-cased alias, or by the upper-cased code when the alias
            // is empty. Two fields that map to the same key make ToDictionary throw.
            ContentFields = properties.Fields.ToDictionary(f => string.IsNullOrEmpty(f.FieldsAlias) ? f.Code.ToUpper() : f.FieldsAlias.ToUpper(), f => f);
			AccessParams = properties.AccessParams;
            CanScanQr = properties.CanScanQr;
            InputQr = properties.InputQr;
            Methods = properties.Methods;
            // Multi-choice starts in the state given by the access parameters, and the setter also
            // clears IsChecked.
            ShowMultiChoiceButton = properties.AccessParams.DefaultMultiChoiceEnableState;
            // && binds before ||, so the row is read-only when the item says so, when it already
            // was, or when edit, delete and add-attachment are all denied. For example, CanEdit
            // false, CanDelete false and CanAddAttachment true keep the row editable.
            IsReadOnly = item.IsReadOnly || IsReadOnly || !access.CanEdit && !access.CanDelete && !access.CanAddAttachment;
            Title = Title; // hack: make banner redraw
        }
    }
}
