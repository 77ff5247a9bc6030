/*
 * Backs a screen that lists the positions of one position type within a process document,
 * optionally nested under a parent item, and keeps that list in step with the timeline base class.
 * Positions come from the document repository while the network is reachable and are merged with
 * items saved in the local database; offline, only local items are shown. Paging goes through the
 * LoadNext and LoadPrevious overrides into loadDocumentPositions, while full reloads go through
 * reLoadDocumentPositions, and both share getDocumentsPositions for fetching and load counters. A
 * scanned code is handled by an online path that asks the server to resolve it, or an offline path
 * that stores a new unsynced item locally. Results reach the views through MessagingCenter, so the
 * order of collection updates and messages matters to the listening pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Wms.Model;
using Wms.Repository;
using Common.Core.Tools;
using Common.Core.ViewModel;
using Xamarin.Forms;
using Wms.Tools;
using Messages = Wms.Tools.Messages;
using Wms.Resources;
using Wms.View;
using static Wms.Helpers.Settings;
using Plugin.Media;
using Acr.UserDialogs;
using Common.Core;
using Plugin.Connectivity;
using Common.Core.Model;
using Common.Core.Helpers;
using Common.Core.Tools.RequestHandling;
using FFImageLoading.Forms;

namespace Wms.ViewModel
{
    public class ProcessPositionsTypeViewModel : TimelineViewModelBase<ItemViewModel>
    {
        /// <summary>
        /// Extra filter criteria passed unchanged into every retrieve request, for both paging and
        /// full reloads.
        /// </summary>
        private Dictionary<string, FilterParams> _additionalFilter = new Dictionary<string, FilterParams>();
        private ObservableCollectionFast<ItemViewModel> _itemCollection = new ObservableCollectionFast<ItemViewModel>();
        /// <summary>
        /// Filled lazily by MenuActions and then cached; once it holds entries it is never rebuilt.
        /// </summary>
        private readonly Dictionary<string, string> _menuActions = new Dictionary<string, string>();
        private List<Method> _method = new List<Method>();
        /// <summary>
        /// Maps a method's display name to its code; filled once by MultipleChoiceMenuActions.
        /// </summary>
        private readonly Dictionary<string, string> _multipleChoiceMenuActions = new Dictionary<string, string>();
        private ProcessItemProperties _processItemProperties = new ProcessItemProperties();
        /// <summary>
        /// Set only by the parameterized constructor; the scan and load paths rely on it, so the
        /// parameterless constructor leaves them unusable.
        /// </summary>
        private readonly ItemLocalDatabaseRepository _itemLocalDatabaseRepository;
        private string _searchText;
        private AccessParams _accessParams;
        private bool _moreButtonVisible;
        private bool _canScanQr;
        private bool _inputQr;
        private EditMode _editMode;
        private string _editButtonText;
        private string _editIconName;
        private bool _showMultiChoiceButtons;
        private string _rowsLoaded;
        private bool _showLoadedQuantity;
        private Command _moreOptions;

        public ProcessViewModel ProcessViewModel { get; set; }
        /// <summary>
        /// Id and ProcessType read through ProcessViewModel, so they need it to be set first.
        /// </summary>
        public string Id => ProcessViewModel.Id;
        public Dictionary<string, object> AdditionalKeys { get; set; }
        public string ProcessType => ProcessViewModel.Type;
        public string Title { get; set; }
        public string DocumentId { get; set; }
        public string PositionType { get; }
        /// <summary>
        /// Null for a top-level list; when set, scans resolve against this parent and locate
        /// messages use the child variant.
        /// </summary>
        public string ParentItemId { get; }
        public string ParentItemType { get; }
        public int Level { get; set; }
        public DirectionScroll ScrollTo { get; set; }
        public bool ItemsHasChanges { get; set; }

        public string SearchText
        {
            get { return _searchText; }
            set { SetPropertyChanged(ref _searchText, value); }
        }

        public Dictionary<string, FilterParams> AdditionalFilter
        {
            get { return _additionalFilter; }
            set { SetPropertyChanged(ref _additionalFilter, value); }
        }
        public bool SearchBarVisible
        {
            get
            {
                // True as soon as at least one field allows searching; false when Fields is null
                // or has no searchable field.
                return ItemProperties.Fields != null && ItemProperties.Fields.Any(f => f.CanSearch);
            }
        }

        public ObservableCollectionFast<ItemViewModel> ItemCollection
        {
            get { return _itemCollection; }
            set { SetPropertyChanged(ref _itemCollection, value); }
        }

        public AccessParams AccessParams
        {
            get { return _accessParams; }
            set { SetPropertyChanged(ref _accessParams, value); }
        }

        public Dictionary<string, string> MenuActions
        {
            get
            {
                // The cache is returned as is once it has entries; while it is empty it is rebuilt
                // on every read, so permissions granted later still show up. Each key is the
                // localized label and each value a fixed action name.
                if (_menuActions.Any() || AccessParams == null) return _menuActions;
                if (AccessParams.CanEdit)
                {
                    _menuActions.Add(WmsResources.Edit, "Edit");
                }

                if (AccessParams.CanDelete)
                {
                    _menuActions.Add(WmsResources.Delete, "Delete");
                }

                if (AccessParams.CanAddAttachment)
                {
                    _menuActions.Add(WmsResources.AddPhoto, "Add Photo");
                }

                return _menuActions;
            }
        }

        public List<Method> Methods
        {
            get { return _method; }
            set { SetPropertyChanged(ref _method, value); }
        }

        public Dictionary<string, string> MultipleChoiceMenuActions
        {
            get
            {
                // Built only while multi-choice mode is on and the cache is empty; methods are
                // taken in SortOrder, so when two share a name the one with the lower SortOrder
                // keeps the entry.
                if (Methods != null && ShowMultiChoiceButtons && !_multipleChoiceMenuActions.Any())
                    foreach (var method in Methods.Where(m => m.AvailableInMultiChoice).OrderBy(m => m.SortOrder))
                        if (!_multipleChoiceMenuActions.ContainsKey(method.Name))
                            _multipleChoiceMenuActions.Add(method.Name, method.Code);
                return _multipleChoiceMenuActions;
            }
        }

        public bool MoreButtonVisible
        {
            get
            {
                // The getter always recomputes from MenuActions, so a value given to the setter
                // lasts only until the next read.
                _moreButtonVisible = MenuActions.Any();
                return _moreButtonVisible;
            }
            set { SetPropertyChanged(ref _moreButtonVisible, value); }
        }
        public bool CanScanQr
        {
            get
            {
                return _canScanQr;
            }
            set { SetPropertyChanged(ref _canScanQr, value); }
        }
        public bool InputQr
        {
            get
            {
                return _inputQr;
            }
            set { SetPropertyChanged(ref _inputQr, value); }
        }
        /// <summary>
        /// Both lengths together choose which control shows. With CanScanQr only, the entry gets 0
        /// and the button fills the row; with InputQr only, the button gets 0; with both set or
        /// neither set, the button takes one star and the entry five.
        /// </summary>
        public GridLength QrButtonLength => (CanScanQr ? GridLength.Star : InputQr ? new GridLength(0, GridUnitType.Absolute) : GridLength.Star);

        public GridLength QrEntryLength => (InputQr ? new GridLength(5, GridUnitType.Star) : CanScanQr ? new GridLength(0, GridUnitType.Absolute) : new GridLength(5, GridUnitType.Star));

        public EditMode EditMode
        {
            get
            {
                return _editMode;
            }

            set
            {
                SetPropertyChanged(ref _editMode, value);
                // Only Add, Edit and Delete change the button text and icon; any other mode leaves
                // the previous values in place.
                switch (EditMode)
                {
                    case EditMode.Add:
                        EditButtonText = WmsResources.AddDocument;
                        EditIconName = "accept_white.png";
                        break;
                    case EditMode.Edit:
                        EditButtonText = WmsResources.SaveDocument;
                        EditIconName = "accept_white.png";
                        break;
                    case EditMode.Delete:
                        EditButtonText = WmsResources.DeleteDocument;
                        EditIconName = "cancel.png";
                        break;
                }
            }
        }

        public ProcessItemProperties ItemProperties
        {
            get
            {
                return _processItemProperties;
            }
            set
            {
                SetPropertyChanged(ref _processItemProperties, value);
            }
        }

        public List<CellarRule> CellarRuleList { get; set; }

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

        public bool ShowMultiChoiceButtons
        {
            get { return _showMultiChoiceButtons; }
            set
            {
                SetPropertyChanged(ref _showMultiChoiceButtons, value);
                // Pushes the new state to every loaded item; items created later copy it from this
                // property when they are built.
                foreach (var item in ItemCollection) item.ShowMultiChoiceButton = _showMultiChoiceButtons;
            }
        }

        /// <summary>
        /// Filled from the last online fetch; offline fetches leave these counts and HasMoreData
        /// unchanged.
        /// </summary>
        public int TotalPositionsCount { get; set; }
        public int RemainPositionsCount { get; set; }
        public string RowsLoaded
        {
            get
            {
                return _rowsLoaded;
            }

            set
            {
                SetPropertyChanged(ref _rowsLoaded, value);
            }
        }

        public bool ShowLoadQuantity
        {
            get
            {
                return _showLoadedQuantity;
            }

            set
            {
                SetPropertyChanged(ref _showLoadedQuantity, value);
            }
        }

        public Command MoreOptions =>
           _moreOptions ?? (_moreOptions = new Command(moreOptions =>
           {
               MessagingCenter.Send(this, Messages.MoreProcessOptions);
           }));

        public Color BackgroundColorButton
        {
            get
            {
                // The button color depends only on the running application's id, with a third
                // color for any id other than the two compared here.
                if (Text.CompareEx(ApplicationBase.Current.AppId, "MP"))
                {
                    return Color.FromHex("#353943");
                }
                else if (Text.CompareEx(ApplicationBase.Current.AppId, "WMS"))
                {
                    return Color.FromHex("#7b1fa2");
                }
                else return Color.FromHex("#326DA8");
            }
        }

        private Command _scanBarcodeCommand;
        public Command ScanBarcodeCommand
        {
            get
            {

                return _scanBarcodeCommand ?? (_scanBarcodeCommand = new Command(() =>
                {
                    // The busy scope covers only sending the scan request; the callback runs
                    // later, outside it, and HandleScanResult guards against busy state itself.
                    if (IsBusy == false)
                    {
                        using (new Busy(this))
                        {
                            MessagingCenter.Send<ApplicationBase, System.Action<string>>(ApplicationBase.Current, "ScanBarcode", async qrCode =>
                            {
                                await HandleScanResult(qrCode);
                            });
                        }
                    }
                }));
            }
        }

        private Command _scrollToCommand;
        public Command ScrollToCommand
        {
            get
            {
                return _scrollToCommand ?? (_scrollToCommand = new Command(() =>
                {
                    // Sends the last item when scrolling to the finish and the first item
                    // otherwise; with an empty or null collection the message carries null.
                    MessagingCenter.Send(this, Messages.ItemsDirectionScroll, ScrollTo == DirectionScroll.Finish ? ItemCollection?.LastOrDefault() : ItemCollection?.FirstOrDefault());
                }));
            }
        }

        /// <summary>
        /// Returns false when busy or the code is null or empty. True means the scan was handed to
        /// the main thread, not that it succeeded, because the posted work is not awaited. On UWP
        /// reachability comes from ApplicationBase and elsewhere from CrossConnectivity; the online
        /// path is also taken whenever automatic offline mode is off, even without a network.
        /// </summary>
        public async Task<bool> HandleScanResult(string qrCode)
        {

            if (IsBusy == true)
                return false;

            using (new Busy(this))
            {
                if (string.IsNullOrEmpty(qrCode))
                {
                    return false;
                }
                try
                {
                    if (Device.RuntimePlatform == "UWP")
                        if (ApplicationBase.IsNetworkReachable || !Wms.Helpers.Settings.AutomaticallyOfflineMode)
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await ScanWhenNetWorkIsReachable(qrCode);
                            });
                        else
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await ScanWhenNetWorkIsNotReachable(qrCode);
                            });
                    else if (CrossConnectivity.Current.IsConnected || !Wms.Helpers.Settings.AutomaticallyOfflineMode)
                        Device.BeginInvokeOnMainThread(async () => {
                            await ScanWhenNetWorkIsReachable(qrCode);
                        }); else Device.BeginInvokeOnMainThread(async () => {
                            await ScanWhenNetWorkIsNotReachable(qrCode);
                        });
                    // Sent right after dispatching, so the process screen may refresh before the
                    // posted scan work has run.
                    MessagingCenter.Send(ProcessViewModel, Messages.NeedRefreshProcess);

                    return true;
                }
                catch (Exception e)
                {
                    // Only exceptions raised while dispatching reach here; errors inside the
                    // posted lambdas are not caught by this block.
                    UserDialogs.Instance.Toast(WmsResources.ScanningCompletedWithError);
                    return false;
                }
            }
        }

        /// <summary>
        /// Copies the process into a Process object and scans against either the parent item or, at
        /// top level, a placeholder item whose Id is "0". The result is then merged into
        /// ItemCollection and the matching item is located or opened for editing. The error message
        /// shown reads network problems when the platform reports no connection, and a generic scan
        /// failure otherwise.
        /// </summary>
        private async Task<bool> ScanWhenNetWorkIsReachable(string qrCode)
        {
            var processPosition = new Process();
            processPosition.Type = ProcessType;
            processPosition.Id = Id;
            processPosition.Content = ProcessViewModel.Content;
            processPosition.AutoCompleteContent = ProcessViewModel.AutoCompleteContent;
            processPosition.IsReadOnly = ProcessViewModel.IsReadOnly;
            processPosition.Title = ProcessViewModel.Title;
            var item = !string.IsNullOrWhiteSpace(ParentItemId) ? new Item { Id = ParentItemId, Type = ParentItemType, DocumentId = Id, IsSync = true } : new Item { Id = "0", Type = PositionType, DocumentId = Id, IsSync = true };
            var scanResult = await DocumentRepository.DocumentPositionsScanQr(processPosition, item, PositionType, qrCode, null, ProcessType).ExecuteWithLoading("");
            if (RequestHandler.HandleRequestResult(new RequestHandlingParameters
            {
                RequestResult = scanResult,
                DefaultErrorMessage = (Device.RuntimePlatform == "UWP" && !ApplicationBase.IsNetworkReachable || Device.RuntimePlatform == "Android" && !CrossConnectivity.Current.IsConnected) ? WmsResources.NetworkProblems : WmsResources.ScanningFails,
                IsAwaitingClosureOnErrorMessage = true,
            }).HasError)
            {
                // An error stops processing only when the result lacks the item list or the item
                // to locate; an error result that carries both still gets merged below.
                if (scanResult?.ItemList == null || scanResult.ItemToLocate == null)
                {
                    return false;
                }
            }
            // When the server asks for a reread, the whole list is reloaded before merging, so the
            // merge then runs against fresh data.
            if (scanResult.ReRead)
            {
                await reLoadDocumentPositions();
            }
            var itemList = scanResult.ItemList?.ProcessPositionsList;
            if (itemList == null || !itemList.Any())
            {
                return true;
            }
            // For each returned position, a non-empty strip color is copied onto loaded items with
            // the same DocumentId and Id. A position whose Id is not yet loaded is added, and that
            // presence check compares Id only.
            foreach (var i in itemList)
            {
                foreach (var i2 in ItemCollection)
                {
                    if (Text.CompareEx (i.DocumentId, i2.DocumentId) && Text.CompareEx(i.Id, i2.Id))
                    {
                        if (!String.IsNullOrWhiteSpace(i.StripHexColor))
                        {
                            i2.StripHexColor = i.StripHexColor;
                        }
                    }
                }
                if (!ItemCollection.Select(x => x).Any(x => Text.CompareEx(x.Id, i.Id)))
                {
                    i.ProcessType = ProcessType;
                    var itemViewModel = new ItemViewModel(i) { AccessParams = ItemProperties.AccessParams, IsReadOnly = i.IsReadOnly, Level = Level, AdditionalKeys = AdditionalKeys };
                    ItemCollection.Add(itemViewModel);
                }
            }
            ItemViewModel itemToLocate = null;
            if (scanResult.ItemToLocate != null)
            {
                // Ids and document ids are compared after trimming, so "12 " matches "12"; a null
                // on either side only matches another null.
                itemToLocate = ItemCollection.FirstOrDefault(i => i?.Id?.Trim() == scanResult.ItemToLocate?.Id?.Trim() && i?.DocumentId?.Trim() == scanResult.ItemToLocate?.DocumentId?.Trim());
                if (itemToLocate != null)
                {
                    // Missing per-item settings are filled from the type defaults. Each field is
                    // keyed by its alias in upper case, or its code when the alias is empty, so
                    // alias "qty" becomes "QTY"; two fields reaching the same key would make
                    // ToDictionary throw.
                    itemToLocate.ContentFields = itemToLocate.ContentFields ?? ItemProperties.Fields.ToDictionary(f => string.IsNullOrEmpty(f.FieldsAlias) ? f.Code.ToUpper() : f.FieldsAlias.ToUpper(), f => f);
                    itemToLocate.AccessParams = itemToLocate.AccessParams ?? ItemProperties.AccessParams;
                    itemToLocate.Methods = itemToLocate.Methods ?? ItemProperties.Methods;
                    itemToLocate.ShowMultiChoiceButton = ShowMultiChoiceButtons;
                }
            }
            if (itemToLocate == null)
            {
                return true;
            }
            // The server decides between opening the edit screen and only scrolling to the item.
            if (scanResult.ShowEditScreen)
            {
                MessagingCenter.Send(itemToLocate, Messages.EditItem);
            }
            else MessagingCenter.Send(this, string.IsNullOrWhiteSpace(ParentItemId) ? Messages.LocateItem : Messages.LocateChildItem, itemToLocate);
            return true;
        }
        /// <summary>
        /// Offline path: builds an HTML description and stores a new unsynced item locally, unless
        /// the same code was already stored for this document and type. In that case the existing
        /// row is highlighted and located, a toast is shown and false is returned.
        /// </summary>
        private async Task<bool> ScanWhenNetWorkIsNotReachable(string qrCode)
        {
            var descriptionBuilder = new StringBuilder();
            // Each line ends in "<br>"; the first line is always written, so the description is
            // never shorter than those four characters.
            descriptionBuilder.AppendFormat("<b>{0}</b> {1}<br>", WmsResources.DateOfAddition, Text.Convert(DateTime.Now, Text.DateTimeView.ShortFull));
            if (ItemProperties.CanScanQr)
            {
                descriptionBuilder.AppendFormat("<b>{0}:</b> {1}<br>", WmsResources.QrCode, qrCode);
            }
            foreach (var field in ItemProperties.Fields)
            {
                if (field.VisibleInDescription)
                {
                    descriptionBuilder.AppendFormat("<b>{0}</b> {1}<br>", field.DisplayName, field.DefaultValue);
                }
            }
            var description = descriptionBuilder.ToString();
            // Removes the final "<br>", so "<b>A</b> 1<br><b>B</b> 2<br>" becomes "<b>A</b>
            // 1<br><b>B</b> 2".
            var descriptionText = description.Substring(0, description.Length - 4);
            var newLocalItem = new Item
            {
                DocumentId = Id,
                Type = PositionType,
                ParentItemId = ParentItemId,
                ParentItemType = ParentItemType,
                ProcessType = ProcessType,
                QrCode = qrCode,
                Content = new ObservableDictionary<string, object>(),
                Description = descriptionText,
                DescriptionInGrid = new List<FieldDescriptionInGrid>(),
                TimeStamp = DateTime.Now,
                StripHexColor = "#f2e8a7",
                IsSync = false
            };
            // A duplicate needs the same QR code, the same document id and the same item type in
            // the local database; the same code under another type still counts as new.
            if(_itemLocalDatabaseRepository.Retrieve().Where(item => item.QrCode == newLocalItem.QrCode && item.DocumentId == newLocalItem.DocumentId && item.Item.Type == newLocalItem.Type).ToList().Count != 0)
            {
                // The on-screen row is found by DocumentId and QrCode only; if none is loaded,
                // just the toast is shown.
                var itemViewModel = ItemCollection.FirstOrDefault(item => Text.CompareEx (item.DocumentId, newLocalItem.DocumentId) && Text.CompareEx(item.QrCode, newLocalItem.QrCode));
                if (itemViewModel != null)
                {
                    itemViewModel.Description = newLocalItem.Description;
                    itemViewModel.DescriptionInGrid = newLocalItem.DescriptionInGrid;
                    itemViewModel.Type = newLocalItem.Type;
                    itemViewModel.DocumentId = newLocalItem.DocumentId;
                    itemViewModel.ContentFields = itemViewModel.ContentFields ?? ItemProperties.Fields.ToDictionary(f => string.IsNullOrEmpty(f.FieldsAlias) ? f.Code.ToUpper() : f.FieldsAlias.ToUpper(), f => f);
                    itemViewModel.AccessParams = itemViewModel.AccessParams ?? ItemProperties.AccessParams;
                    itemViewModel.Methods = itemViewModel.Methods ?? ItemProperties.Methods;
                    itemViewModel.ShowMultiChoiceButton = ShowMultiChoiceButtons;
                    itemViewModel.BackgroundColor = Color.FromHex("#a4dbc6");
                    MessagingCenter.Send(this, Messages.LocateItem, itemViewModel);
                }
                UserDialogs.Instance.Toast(WmsResources.BarcodeWasScannedEarlier);
                return false;
            }
            // The view model is added only if the save reports true, but the list is reloaded
            // after either outcome.
            if (_itemLocalDatabaseRepository.SaveItem(newLocalItem) == true)
            {
                var itemViewModel = new ItemViewModel(newLocalItem)
                {
                    Id = newLocalItem.Id,
                    QrCode = newLocalItem.QrCode,
                    DocumentId = newLocalItem.DocumentId,
                    AccessParams = ItemProperties.AccessParams,
                    CanScanQr = ItemProperties.CanScanQr,
                    IsReadOnly = newLocalItem.IsReadOnly,
                    StripHexColor = newLocalItem.IsSync ? "#FFC37A" : "#77D065",
                    Level = Level,
                    AdditionalKeys = AdditionalKeys
                };
                ItemCollection.Add(itemViewModel);
            }
            await reLoadDocumentPositions();
            return true;
        }

        private Command _resetItemsCommand;
        public Command ResetItemsCommand
        {
            get
            {

                return _resetItemsCommand ?? (_resetItemsCommand = new Command(async () =>
                {
                    // Ignored while a refresh is already running; the Refreshing scope sets and
                    // clears that state around the work.
                    if (IsRefreshing == true)
                        return;

                    using (new Refreshing(this))
                    {
                        MessagingCenter.Send(this, Messages.ResetItems);
                        // An empty timeline is seeded through LoadPrevious from the first key
                        // value; otherwise the existing list is replaced by a full reload.
                        if (Elements.Count == 0)
                            ResetElements(await LoadPrevious(GetFirstKeyValue()));
                        else await reLoadDocumentPositions();
                        // The flag is cleared before notifying, so each batch of changes raises
                        // NewItemsAdded only once.
                        if (ItemsHasChanges)
                        {
                            ItemsHasChanges = false;
                            MessagingCenter.Send(ApplicationBase.Current, Messages.NewItemsAdded);
                        }
                    }
                }));
            }
        }

        private bool _firstOpenPosition = false;
        /// <summary>
        /// Does nothing while busy; otherwise it marks the model busy and refreshing for the whole
        /// load.
        /// </summary>
        public async Task LoadDocumentPositions(bool firstOpen = false)
        {
            if (IsBusy == true)
                return;

            using (new Busy(this))
            {
                using (new Refreshing(this))
                {
                    if (Elements.Count == 0)
                    {
                        // Starts the search one second after the first key value, whereas
                        // ResetItemsCommand uses the value unchanged.
                        var news = await LoadPrevious(GetFirstKeyValue().AddSeconds(1));
                        ResetElements(news);
                    }
                    else await reLoadDocumentPositions();
                }
            }
        }

        /// <summary>
        /// Full reload without a date or direction. It replaces ItemCollection in one Reset call,
        /// then resets the timeline elements on the main thread and asks for cellar data to be
        /// reread.
        /// </summary>
        private async Task reLoadDocumentPositions()
        {
            var itemRetrieveParams = new ProcessItemRetrieveParams
            {
                DocumentId = Id,
                ProcessPositionTypeCode = PositionType,
                ProcessTypeCode = ProcessType,
                SearchQuery = SearchText,
                ParentItemId = ParentItemId,
                AdditionalFilter = AdditionalFilter,
                AdditionalKeys = AdditionalKeys
            };
            var items = await getDocumentsPositions(itemRetrieveParams);
            // A null list clears the collection, but the timeline elements are not reset and no
            // reread message is sent.
            if(items.ProcessPositionsList == null)
            {
                ItemCollection.Clear();
            }
            else
            {
                ItemCollection.Reset(items.ProcessPositionsList.Select(item =>
                {
                    var access = ItemProperties.AccessParams;
                    item.ProcessType = ProcessType;
                    var itemViewModel = new ItemViewModel(item)
                    {
                        AccessParams = ItemProperties.AccessParams,
                        ContentFields = ItemProperties.Fields.ToDictionary(f => string.IsNullOrEmpty(f.FieldsAlias) ? f.Code.ToUpper() : f.FieldsAlias.ToUpper(), f => f),
                        Methods = ItemProperties.Methods,
                        IsReadOnly = ( item.IsReadOnly || access?.CanEdit != true && access?.CanDelete != true && access?.CanAddAttachment != true),
                        CanScanQr = CanScanQr,
                        ShowMultiChoiceButton = ShowMultiChoiceButtons,
                        Level = Level,
                        ParentItemId = ParentItemId,
                        AdditionalKeys = AdditionalKeys
                    };
                    // Fields sent for this specific item override the type's fields under the same
                    // alias-or-code key, and any extra keys are added.
                    if (items.ProcessItemsProperties != null && items.ProcessItemsProperties.TryGetValue(item.Id, out var contentFields))
                    {
                        foreach (var field in contentFields)
                        {
                            var key = string.IsNullOrEmpty(field.FieldsAlias) ? field.Code.ToUpper() : field.FieldsAlias.ToUpper();
                            itemViewModel.ContentFields[key] = field;
                        }
                    }
                    return itemViewModel;
                }).ToList());
                // Elements are rebuilt from the finished collection on the main thread, so the
                // timeline may update just after this method returns.
                Device.BeginInvokeOnMainThread(() => { ResetElements(ItemCollection); });
                MessagingCenter.Send(this, Messages.ReReadCellar);
            }
        }

        /// <summary>
        /// One page in the given direction: 0 from LoadNext and 1 from LoadPrevious, starting at
        /// the given date. New rows are appended to ItemCollection, and the full fetched list is
        /// returned to the base class, including rows that were not appended.
        /// </summary>
        private async Task<List<ItemViewModel>> loadDocumentPositions(DateTime value, int direction)
        {
            var itemRetrieveParams = new ProcessItemRetrieveParams
            {
                DocumentId = Id,
                ProcessPositionTypeCode = PositionType,
                ProcessTypeCode = ProcessType,
                SearchQuery = SearchText,
                ParentItemId = ParentItemId,
                Direction = direction,
                SearchDateTime = value,
                AdditionalFilter = AdditionalFilter,
                AdditionalKeys = AdditionalKeys
            };
            var items = await getDocumentsPositions(itemRetrieveParams);
            // With no list or no item properties, the result is empty and the collection is left
            // untouched.
            if (items.ProcessPositionsList == null || ItemProperties == null)
            {
                return new List<ItemViewModel>();
            }
            var documentPositionsList = items.ProcessPositionsList.Select(item =>
            {
                item.ProcessType = ProcessType;
                // This constructor receives the type properties directly, unlike the reload path,
                // which sets access, fields and methods one by one.
                var itemViewModel = new ItemViewModel(item, ItemProperties)
                {
                    ShowMultiChoiceButton = ShowMultiChoiceButtons,
                    Level = Level,
                    ParentItemId = ParentItemId,
                    AdditionalKeys = AdditionalKeys
                };
                if (items.ProcessItemsProperties == null)
                {
                    return itemViewModel;
                }
                if (items.ProcessItemsProperties.TryGetValue(item.Id, out var contentFields))
                {
                    foreach (var field in contentFields)
                    {
                        var key = string.IsNullOrEmpty(field.FieldsAlias) ? field.Code.ToUpper() : field.FieldsAlias.ToUpper();
                        itemViewModel.ContentFields[key] = field;
                    }
                }
                return itemViewModel;
            }).ToList();
            var addingItems = new List<ItemViewModel>();
            foreach (var documentPosition in documentPositionsList)
            {
                // A synced position already loaded with the same Id and DocumentId is skipped,
                // which keeps paging from adding duplicates.
                if (documentPosition.IsSync && ItemCollection.Any(i => Text.CompareEx(i.Id, documentPosition.Id) && Text.CompareEx(i.DocumentId, documentPosition.DocumentId)))
                {
                    continue;
                }
                // A synced position that gets here is always added. An unsynced one is added only
                // if no loaded row shares its QR code, document id and process type, so a local
                // item and its list copy appear once.
                if (documentPosition.IsSync || !ItemCollection.Any(i => Text.CompareEx(i.QrCode, documentPosition.QrCode) && Text.CompareEx(i.DocumentId, documentPosition.DocumentId) && Text.CompareEx(i.ProcessType, documentPosition.ProcessType)))
                {
                    addingItems.Add(documentPosition);
                }
            }
            ItemCollection.AddRangeBottom(addingItems);
            MessagingCenter.Send(this, Messages.ReReadCellar);
            return documentPositionsList;
        }

        /// <summary>
        /// When the network is unreachable, only local items for this document and position type
        /// are returned, and the counters and HasMoreData keep their old values. Online, the local
        /// items are appended after the server list.
        /// </summary>
        private async Task<ProcessItemCollectionRequestResult> getDocumentsPositions(ProcessItemRetrieveParams itemRetrieveParams)
        {
            if (!ApplicationBase.IsNetworkReachable)
            {
                return new ProcessItemCollectionRequestResult()
                {
                    ProcessPositionsList = _itemLocalDatabaseRepository.RetrieveItems(itemRetrieveParams.DocumentId, itemRetrieveParams.ProcessPositionTypeCode)
                };
            }
            var items = (await DocumentRepository.GetDocumentPositions(itemRetrieveParams)) ?? new ProcessItemCollectionRequestResult();
            items.ProcessPositionsList.AddRange(_itemLocalDatabaseRepository.RetrieveItems(itemRetrieveParams.DocumentId, itemRetrieveParams.ProcessPositionTypeCode));

            // These counters come from the latest online fetch, whichever path triggered it.
            HasMoreData = items.HasMoreData;
            TotalPositionsCount = items.TotalPositionQuantity;
            RemainPositionsCount = items.RemainPositionQuantity;
            ShowLoadQuantity = items.ShowLoadQuantity;
            if (ApplicationBase.Current.AppId == "WMS" && ShowLoadQuantity)
            {
                var loadTitle = !string.IsNullOrWhiteSpace(items.LoadTitle) ? items.LoadTitle : WmsResources.ItemLoadTitle;
                // Load progress is shown only for the WMS app, when the server asks for it and a
                // refresh is running. With 120 positions and 20 remaining, it reports 100 of 120;
                // outside a refresh the text is empty.
                RowsLoaded = IsRefreshing ? string.Format(WmsResources.QuantityOfDownloadedPositions, loadTitle, TotalPositionsCount - RemainPositionsCount, TotalPositionsCount) : string.Empty;
            }
            else
            {
                RowsLoaded = string.Empty;
            }
            return items;
        }

        /// <summary>
        /// Direction 0 asks for positions after the given date; LoadPrevious uses 1.
        /// </summary>
        protected override async Task<IEnumerable<ItemViewModel>> LoadNext(DateTime value)
        {
            return await loadDocumentPositions(value, 0);
        }

        protected override async Task<IEnumerable<ItemViewModel>> LoadPrevious(DateTime value)
        {
            return await loadDocumentPositions(value, 1);
        }       

        public ProcessPositionsTypeViewModel() { }
        /// <summary>
        /// Titles the list after the parent item when one is given, otherwise after the process.
        /// </summary>
        public ProcessPositionsTypeViewModel(ProcessViewModel processView, ProcessPositionType positionType, ProcessItemProperties properties, ItemViewModel parentItem = null)
        {
            Title = parentItem == null ? processView.Title : parentItem.Title;
            ParentItemId = parentItem?.Id;
            ParentItemType = parentItem?.Type;
            DocumentId = processView.Id;
            ProcessViewModel = processView;
            AccessParams = processView.AccessParams;
            CanScanQr = properties.CanScanQr;
            InputQr = properties.InputQr;
            ItemProperties = properties;
            PositionType = positionType.Id;
            Methods = properties.Methods;
            // Multi-choice mode starts from the access default, or off when access is missing; the
            // collection is still empty here, so the setter's loop touches no items.
            ShowMultiChoiceButtons = properties.AccessParams?.DefaultMultiChoiceEnableState ?? false;
            // Uses the shared instance, so this list reads and writes the same local store as
            // other screens.
            _itemLocalDatabaseRepository = ItemLocalDatabaseRepository.Instance;
            AdditionalKeys = processView.AdditionalKeys;
        }
    }
}
