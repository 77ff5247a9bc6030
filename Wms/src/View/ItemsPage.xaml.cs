/*
 * Code-behind for a Xamarin.Forms page that lists the positions of one document for a single
 * position type and lets the user act on them. The constructor wires the list header, the scroll
 * button and the hierarchy navigation. OnLoaded loads the positions, builds the row template and
 * adds the toolbar buttons. Most user actions arrive as MessagingCenter messages, which are
 * handled by pushing edit, print or attachment pages or by calling the document and local-database
 * repositories. Handlers are registered in OnAppearing and mostly removed in OnDisappearing; the
 * rest are removed in UnsubscribeFromMessages. Pages pushed on top report back by setting
 * _pendingToReRead, which the next OnAppearing turns into a reload, while _lastDateTimeOnLoading
 * throttles incremental loading and the scroll button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.Core;
using Common.Core.Controls;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Common.Core.Model;
using Common.Core.Tools;
using Common.Core.Tools.RequestHandling;
using Common.Core.ViewModel;
using Common.ZplPrinting;
using Plugin.Connectivity;
using Plugin.Media.Abstractions;
using Wms.Helpers;
using Wms.Model;
using Wms.Repository;
using Wms.Resources;
using Wms.Tools;
using Wms.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Application = Xamarin.Forms.Application;
using WindowSoftInputModeAdjust = Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust;
using Messages = Wms.Tools.Messages;
using ListView = Xamarin.Forms.ListView;

namespace Wms.View
{
    public partial class ItemsPage : ItemsPageXaml, IHierarchyPage
    {
        /// <summary>
        /// Shared local store for positions: it receives synced rows when the device goes offline,
        /// answers single-item rereads and deletes while offline, and holds the local copies that
        /// deletion checks first when online.
        /// </summary>
        private readonly ItemLocalDatabaseRepository _itemLocalDatabaseRepository = ItemLocalDatabaseRepository.Instance;

        /// <summary>
        /// Debounce token for scanner input: each qualifying text change swaps in a fresh source
        /// and cancels the old one, so only the most recent 2.5 second wait can go on to handle the
        /// scan.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Time of the last incremental load; DateTime.MinValue marks a fresh reset, which
        /// onItemsAppearing turns into the current time without loading, so the next page of data
        /// waits at least four seconds.
        /// </summary>
        private DateTime _lastDateTimeOnLoading = DateTime.MinValue;

        /// <summary>
        /// Set by callbacks from the filter and edit pages; the next OnAppearing reloads the
        /// positions and the cellar totals, then clears the flag so the reload happens once.
        /// </summary>
        private bool _pendingToReRead;
        /// <summary>
        /// Index of the row that appeared last; onItemsAppearing compares the next appearing index
        /// against it to tell whether the user scrolls down or up.
        /// </summary>
        private int _previousItemIndex = 0;

        /// <summary>
        /// Both header controls are looked up by name in the constructor and stay null when the
        /// list header is not a view.
        /// </summary>
        private MinimalSearchBar _entrySearchText;
        private ExtendedEntry _inputedQrText;
        
        /// <summary>
        /// A single permit, so a second "add photo" request waits until the current capture and
        /// upload have finished or failed.
        /// </summary>
        readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Time of the previous scan-entry change, used to tell quick scanner bursts apart from
        /// characters typed by hand.
        /// </summary>
        private DateTime _lastScanTextChanged = DateTime.Now;

        public HierarchyNavigation HierarchyNavigation { get; set; }

        /// <summary>
        /// Finds the header controls, hides the header row when it would be empty, and subscribes
        /// the hierarchy navigation to the process and parent reread events.
        /// </summary>
        public ItemsPage(ProcessPositionsTypeViewModel processPositionsViewModel, bool subscribeOpenChildItems = false)
        :base(processPositionsViewModel)
        {
            InitializeComponent();

            // The header only carries named controls when it is a view; it gets the page's view
            // model as binding context so its bindings resolve against the same data as the list.
            if ((ItemsListView as ListView)?.Header is Xamarin.Forms.View headerView)
            {
                headerView.BindingContext = ViewModel;
                var headerList = headerView.FindByName<Grid>("ItemHeaderList");
                _entrySearchText = headerView.FindByName<MinimalSearchBar>("EntrySearchText");
                _inputedQrText = headerView.FindByName<ExtendedEntry>("InputedQrText");
                var scanQrCodeButton = headerView.FindByName<BlueButton>("ScanQrCodeButton");

                // With the search bar, the scan entry and the scan button all hidden, the whole
                // header grid is hidden so no empty row is left above the list.
                if (!_entrySearchText.IsVisible && !_inputedQrText.IsVisible && !scanQrCodeButton.IsVisible)
                {
                    headerList.IsVisible = false;
                }
            }
            // Scrolling starts toward the top and the scroll button stays hidden until
            // onItemsAppearing sees the list move.
            ViewModel.ScrollTo = Helpers.Settings.DirectionScroll.Start;
            ButtonItemsScroll.IsVisible = false;

            // Navigation is passed as a lambda, so the page's Navigation property is read each
            // time the helper calls it rather than once here.
            HierarchyNavigation = new HierarchyNavigation(() => Navigation, ViewModel.Level, ViewModel.PositionType);
            HierarchyNavigation.SubscribeToNavigationEvents(processPositionsViewModel.ProcessViewModel);
            HierarchyNavigation.SubscribeParentToRereadEvents(ViewModel);
        }

        /// <summary>
        /// The awaited load runs before ItemProperties is read, so the row template is built from
        /// the properties as they stand after the load; toolbar buttons that depend on those
        /// properties are added afterwards.
        /// </summary>
        protected override async void OnLoaded()
        {
            base.OnLoaded();
            await Task.Delay(100);
            
            await ViewModel.LoadDocumentPositions(true);
            
            var tuner = new PageTuner();
            
            var processItemProperties = ViewModel.ItemProperties;
            
            ItemsListView.ItemTemplate = tuner.TuneDataTemplate(PageListType.Items,
                processItemProperties.DescriptionFormatType, processItemProperties.MaxColumnIndex,
                processItemProperties.MaxRowIndex);

            addButtons();

            // Asks for a sync check, so that, while this page's NeedSync handler is registered,
            // the sync toolbar button is shown or removed to match the loaded rows.
            MessagingCenter.Send(ApplicationBase.Current, Messages.NeedSync);
            
            #region UWP specific stuff

            // On UWP the scan entry takes focus and scrolling to the bottom loads older rows,
            // since this platform uses the ScrolledToBottom event.
            if (Device.RuntimePlatform == Device.UWP)
            {
                _inputedQrText?.Focus();

                ItemsListView.ScrolledToBottom += () =>
                {
                    // A load starts only when the source is a list, more than three seconds have
                    // passed since the last load and the view model reports more data; a busy view
                    // model returns at once so two loads never overlap.
                    if (ItemsListView.ItemsSource is IList list && (DateTime.Now - _lastDateTimeOnLoading).TotalSeconds > 3f &&
                        ViewModel.HasMoreData)
                    {
                        if (ViewModel.IsBusy)
                        {
                            return;
                        }

                        _lastDateTimeOnLoading = DateTime.Now;

                        // The load command runs between BatchBegin and BatchCommit so the page
                        // defers layout while the rows are added.
                        BatchBegin();
                        ViewModel.LoadPreviousElementsCommand.Execute(null);
                        BatchCommit();
                    }
                };
            }

            #endregion
            
            #region IOS specific stuff

            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS, selecting a row runs OpenProcess when the selected item is a
                // ProcessViewModel; any other item type is ignored by the null-conditional call.
                ItemsListView.ItemSelected += (sender, args) => (args.SelectedItem as ProcessViewModel)?.OpenProcess.Execute(null);
            }

            #endregion

            // The parent-reread subscription below is only made on UWP; all other platforms leave
            // here.
            if (Device.RuntimePlatform != Device.UWP)
            {
                return;
            }
            
            // The message name carries the position type, for example position type ROW gives
            // RereadParentItemROW; UnsubscribeFromMessages builds the same string to remove it.
            var requestReReadParentMessage = $"RereadParentItem{ViewModel.PositionType}";
            MessagingCenter.Subscribe<ItemViewModel>(this, requestReReadParentMessage, itemViewModel =>
            {
                ViewModel.ResetItemsCommand.Execute(null);
            });
        }

        /// <summary>
        /// Registers the message handlers each time the page becomes visible; OnDisappearing
        /// removes them again, so a handler never runs twice for one message.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            MessagingCenter.Subscribe<ItemViewModel>(this, Messages.OpenItem, editItem);
            
            // While this page is visible the Android window resizes for the soft keyboard;
            // OnDisappearing switches back to Pan.
            Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

            initializeMoreItemOptionsHandler();

            // After a filter or edit page closes, the load timestamp is reset and the positions
            // and the cellar are refreshed; the load call is not awaited, so reReadCellar runs as
            // soon as LoadDocumentPositions returns.
            if (_pendingToReRead)
            {
                _lastDateTimeOnLoading = DateTime.MinValue;

                ViewModel.LoadDocumentPositions(false);
                reReadCellar();

                _pendingToReRead = false;
            }

            // Scrolls the list to the item sent with the message, aligned to the end, on the main
            // thread, because the message may be sent from any thread.
            MessagingCenter.Subscribe<ProcessPositionsTypeViewModel, ItemViewModel>(this, Messages.ItemsDirectionScroll,
                (sender, item) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ItemsListView.ScrollTo(item, ScrollToPosition.End, false);
                    });
                });

            // Offline means UWP with the network unreachable or Android without connectivity; iOS
            // is never treated as offline by this handler.
            MessagingCenter.Subscribe<ApplicationBase>(this, Messages.OperationsInLocalDb, itemViewModel =>
            {
                bool inLocalDb = (Device.RuntimePlatform == Device.UWP && !ApplicationBase.IsNetworkReachable) ||
                                 (Device.RuntimePlatform == Device.Android && !CrossConnectivity.Current.IsConnected);

                if (inLocalDb)
                {
                    // Going offline copies each synced row to the local store, with the row's Id
                    // saved as its QrCode.
                    foreach (ItemViewModel p in ViewModel.ItemCollection.Where(item => item.IsSync))
                    {
                        Item positionToSave = new Item
                        {
                            QrCode = p.Id,
                            DocumentId = p.DocumentId,
                            Type = p.Type,
                            Description = p.Description,
                            DescriptionInGrid = p.DescriptionInGrid,
                            Content = p.Content,
                            StripHexColor = p.StripHexColor,
                            Title = p.Title,
                            TimeStamp = p.Time,
                            IsSync = p.IsSync,
                            ProcessType = p.ProcessType
                        };
                        _itemLocalDatabaseRepository.SaveItem(positionToSave);
                    }
                }
                else
                {
                    // Going back online deletes the synced local copies for this document and
                    // position type, leaving unsynced local rows in place for a later sync.
                    List<Item> offlinePositions = _itemLocalDatabaseRepository
                        .RetrieveItems(ViewModel.DocumentId, ViewModel.PositionType)
                        .FindAll(item => item.IsSync);

                    foreach (Item offlineDocument in offlinePositions)
                    {
                        _itemLocalDatabaseRepository.DeleteItem(offlineDocument);
                    }
                }
                
                // Either way the list is reloaded so it matches the store it will now read from.
                ViewModel.LoadDocumentPositions(false);
            });

            // Keeps at most one sync button: it is found by its text, shown only when the network
            // is reachable and some row is not synced, and removed otherwise.
            MessagingCenter.Subscribe<ApplicationBase>(this, Messages.NeedSync, itemViewModel =>
            {
                ToolbarItem syncItem = ToolbarItems.FirstOrDefault(n => n.Text.CompareEx(WmsResources.SyncData));

                IEnumerable<ItemViewModel> itemsToSync = ViewModel.ItemCollection.Where(p => !p.IsSync);

                if (ApplicationBase.IsNetworkReachable && itemsToSync.Any())
                {
                    var documentsController = DocumentController.Instance;

                    // A sync button is already on the toolbar, so nothing is added and no second
                    // click handler is attached.
                    if (syncItem != null)
                    {
                        return;
                    }

                    string image = Device.RuntimePlatform == Device.iOS ? "refresh.png" : "sync_white.png";

                    syncItem = new ToolbarItem
                    {
                        Text = WmsResources.SyncData,
                        Icon = image
                    };

                    // The click syncs this document and position type, then awaits the reload
                    // before deciding whether the button is still needed.
                    syncItem.Clicked += async (sender, args) =>
                    {
                        await documentsController.SyncItems(ViewModel.DocumentId, ViewModel.PositionType);

                        await ViewModel.LoadDocumentPositions(false);

                        // The button goes once the reloaded list has no unsynced row left.
                        bool isPositionsLeft = ViewModel.ItemCollection.Any(p => !p.IsSync);

                        if (!isPositionsLeft)
                        {
                            ToolbarItems.Remove(syncItem);
                        }
                    };

                    // The list is refreshed before the button is added, so the rows on screen
                    // match the state the button refers to.
                    ViewModel.RefreshElementsCommand.Execute(null);

                    ToolbarItems.Add(syncItem);
                }
                else
                {
                    if (syncItem != null)
                    {
                        ToolbarItems.Remove(syncItem);
                    }
                }
            });

            // Any sender can ask for the totals grid to be rebuilt from the current rows.
            MessagingCenter.Subscribe<ProcessPositionsTypeViewModel>(this, Messages.ReReadCellar, model => reReadCellar());

            // Child-level pages, those with a parent item, listen for LocateChildItem and
            // top-level pages for LocateItem; OnDisappearing applies the same test to remove the
            // matching one.
            if (!string.IsNullOrWhiteSpace(ViewModel.ParentItemId))
            {
                MessagingCenter.Subscribe<ProcessPositionsTypeViewModel, ItemViewModel>(this, Messages.LocateChildItem, (sender, item) =>
                {
                    item.IsSelected = true;
                    Device.BeginInvokeOnMainThread(() => { ItemsListView.ScrollTo(item, ScrollToPosition.Start, false); });
                });
            }
            else
            {
                MessagingCenter.Subscribe<ProcessPositionsTypeViewModel, ItemViewModel>(this, Messages.LocateItem, (sender, item) =>
                {
                    item.IsSelected = true;
                    Device.BeginInvokeOnMainThread(() => { ItemsListView.ScrollTo(item, ScrollToPosition.Start, false); });
                });
            }

            // Flips a row's check state; when the access parameters do not ask for validation the
            // flip is purely local.
            MessagingCenter.Subscribe<ItemViewModel>(this, Messages.CheckPosition, async itemViewModel =>
            {
                bool isCheckedNewValue = !itemViewModel.IsChecked;

                if (!itemViewModel.AccessParams.CheckValid)
                {
                    itemViewModel.IsChecked = isCheckedNewValue;
                    return;
                }

                // With validation on, the server is asked whether the new state is allowed before
                // anything on screen changes.
                CheckValidRequestResult checkValidRequestResult = await DocumentRepository.MultiSelectItemValid(
                    ViewModel.ProcessViewModel.Process, itemViewModel.Item, isCheckedNewValue);
                
                RequestHandlingResult result =
                    RequestHandler.HandleRequestResult(
                        new RequestHandlingParameters
                        {
                            RequestResult = checkValidRequestResult
                        });

                // A rejected or failed request leaves IsChecked as it was; the error is reported
                // by the request handler.
                if (result.HasError)
                {
                    return;
                }

                itemViewModel.IsChecked = isCheckedNewValue;
                
                // When the server asks for a reread, ItemSaved is sent, and the handler registered
                // below reloads this single row.
                if (checkValidRequestResult.ReRead)
                {
                    MessagingCenter.Send(itemViewModel, Messages.ItemSaved);
                }
            });

            // A reset of the items also resets the load timestamp, so incremental loading restarts
            // its four-second wait.
            MessagingCenter.Subscribe<ProcessPositionsTypeViewModel>(this, Messages.ResetItems, sender => { _lastDateTimeOnLoading = DateTime.MinValue; });

            MessagingCenter.Subscribe<ItemViewModel>(this, Messages.EditItem, editItem);

            MessagingCenter.Subscribe<ItemViewModel>(this, Messages.MultiSelectionModeState, setMultiselectionMode);

            // Checks every row if at least one is unchecked, otherwise unchecks all; with two of
            // three rows checked all three become checked, with all three checked all become
            // unchecked, and an empty list is left unchanged.
            MessagingCenter.Subscribe<ItemViewModel>(this, Messages.CheckAllPositions, (itemViewMdel) =>
            {
                var checkedState = ViewModel.ItemCollection.Any(i => !i.IsChecked);
                foreach (var item in ViewModel.ItemCollection)
                {
                    item.IsChecked = checkedState;
                }
            });

            // The refresh button is shown only when the view model reports changes to the items.
            MessagingCenter.Subscribe<ApplicationBase>(this, Messages.NewItemsAdded, (processesViewModel) => { NeedRefreshButton.IsVisible = ViewModel.ItemsHasChanges; });
            
            // These two outlive a hidden page (UnsubscribeFromMessages removes them), so an earlier
            // appearance's subscription is dropped first and each message runs once.
            MessagingCenter.Unsubscribe<List<string>>(this, Messages.ItemPreviousPage);
            MessagingCenter.Unsubscribe<ItemViewModel>(this, Messages.ItemSaved);
            // Each non-empty list of labels opens one print page per label in turn; the list is
            // copied first, so OpenNextPrintPage removes entries from its own copy and not from
            // the sender's list.
            MessagingCenter.Subscribe<List<string>>(this, Messages.ItemPreviousPage, (printLabels) =>
            {
                if (printLabels.Any())
                {
                    List<string> newList = new List<string>(printLabels);
                    Navigation.SmartPush(new LocalPrintPage(newList.First(), () => { OpenNextPrintPage(newList); }), true);
                }
            });
            
            // A saved row is reread on its own, behind a loading indicator, rather than reloading
            // the whole list.
            MessagingCenter.Subscribe<ItemViewModel>(this, Messages.ItemSaved, async (itemViewModel) =>
            {
                await reReadSingleItem(itemViewModel).ExecuteWithLoading("");
            });
        }

        /// <summary>
        /// Refetches one row and replaces it in place, keeping its check state and title; a row
        /// without an Id or a document Id cannot be looked up, so the whole list is reset instead.
        /// </summary>
        private async Task reReadSingleItem(ItemViewModel itemViewModel)
        {
            if (string.IsNullOrWhiteSpace(itemViewModel.Id) || string.IsNullOrWhiteSpace(itemViewModel.DocumentId))
            {
                ViewModel.ResetItemsCommand.Execute(null);
                return;
            }

            var itemRetrieveParams = new ProcessItemRetrieveParams
            {
                DocumentId = ViewModel.DocumentId,
                ItemId = itemViewModel.Id,
                ParentItemId = ViewModel.ParentItemId,
                ProcessPositionTypeCode = itemViewModel.Type,
                ProcessTypeCode = ViewModel.ProcessType,
                AdditionalFilter = ViewModel.AdditionalFilter,
                AdditionalKeys = ViewModel.AdditionalKeys
            };
            
            List<Item> items;
            
            var itemCollectionResult = new ProcessItemCollectionRequestResult();
            // Online, the server is queried for this item id; a null answer is replaced by an
            // empty result. Offline, all local rows of this document and position type are read
            // instead.
            if (ApplicationBase.IsNetworkReachable)
            {
                itemCollectionResult = await DocumentRepository
                                                   .GetDocumentPositions(itemRetrieveParams)
                                                   .ExecuteWithLoading("") ??
                new ProcessItemCollectionRequestResult();

                items = itemCollectionResult.ProcessPositionsList;
            }
            else
            {
                items = _itemLocalDatabaseRepository.RetrieveItems(itemRetrieveParams.DocumentId, itemRetrieveParams.ProcessPositionTypeCode);
            }

            // An empty answer means the row no longer exists, so it is removed from the list.
            if (!items.Any())
            {
                ViewModel.ItemCollection.Remove(itemViewModel);
                return;
            }
            
            MessagingCenter.Send(ViewModel.ProcessViewModel, Messages.NeedRefreshProcess);
            
            // Server rows are matched by Id and document, local rows by QrCode and document, since
            // the offline copies store the row Id in QrCode.
            var refreshedItem = ApplicationBase.IsNetworkReachable
                ? items.FirstOrDefault(i => i.Id.CompareEx(itemViewModel.Id) && i.DocumentId.CompareEx(itemViewModel.DocumentId))
                : items.FirstOrDefault(p => p.QrCode.CompareEx(itemViewModel.QrCode) && p.DocumentId.CompareEx(itemViewModel.DocumentId));

            if (refreshedItem == null)
            {
                ViewModel.ItemCollection.Remove(itemViewModel);
                return;
            }

            var accessParams = ViewModel.ItemProperties.AccessParams;
            refreshedItem.ProcessType = ViewModel.ProcessType;
            refreshedItem.AdditionalKeys = ViewModel.AdditionalKeys;

            // Content fields are keyed by alias, or by code when the alias is empty, in upper
            // case; two fields with the same key make ToDictionary throw.
            var newItemViewModel = new ItemViewModel(refreshedItem)
            {
                AccessParams = ViewModel.ItemProperties.AccessParams,
                ContentFields = ViewModel.ItemProperties.Fields.ToDictionary(
                    f => string.IsNullOrEmpty(f.FieldsAlias) ? f.Code.ToUpper() : f.FieldsAlias.ToUpper(),
                    f => f
                ),
                
                Methods = ViewModel.ItemProperties.Methods,
                IsReadOnly = refreshedItem.IsReadOnly || ((!accessParams.CanEdit) && (!accessParams.CanDelete) && (!accessParams.CanAddAttachment)),
                ShowMultiChoiceButton = ViewModel.ShowMultiChoiceButtons,
                IsChecked = itemViewModel.IsChecked,
                Title = itemViewModel.Title,
                Level = ViewModel.Level,
                ParentItemId = ViewModel.ParentItemId
            };

            // Per-item field properties from the server replace or add entries under the same
            // upper-case key rule, so one row can differ from the shared field set.
            if (ApplicationBase.IsNetworkReachable && itemCollectionResult.ProcessItemsProperties != null)
            {
                if (itemCollectionResult.ProcessItemsProperties.TryGetValue(newItemViewModel.Id, out var fields))
                {
                    foreach (var contentField in fields)
                    {
                        var fieldAliasName = string.IsNullOrEmpty(contentField.FieldsAlias)
                            ? contentField.Code.ToUpper()
                            : contentField.FieldsAlias.ToUpper();
                        newItemViewModel.ContentFields[fieldAliasName] = contentField;
                    }
                }
            }

            // The old view model may have left the list while the request ran; in that case the
            // new one is discarded instead of being inserted.
            var index = ViewModel.ItemCollection.IndexOf(itemViewModel);
            if (index < 0)
            {
                return;
            }

            ViewModel.ItemCollection[index] = newItemViewModel;

            // The reset timestamp keeps the replacement from counting as a recent load in
            // onItemsAppearing.
            _lastDateTimeOnLoading = DateTime.MinValue;
        }

        /// <summary>
        /// Called when a print page finishes: the printed first label is removed, then the next one
        /// is opened or, once none remain, SmartPop is called; with labels A and B, A prints, then
        /// B, then the pop follows.
        /// </summary>
        private void OpenNextPrintPage(List<string> labels)
        {
            labels.RemoveAt(0);
            if (!labels.Any())
            {
                Navigation.SmartPop(true);
                return;
            }

            Navigation.SmartPush(new LocalPrintPage(labels.First(), () => { OpenNextPrintPage(labels); }), true);
        }

        /// <summary>
        /// Incoming notifications are handed to the shared helper together with this page's view
        /// model.
        /// </summary>
        protected override void OnIncomingPayload(NotificationPayload payload)
        {
            NotificationPayloadWork.OnIncomingProcessPositionsPayloadExec(payload, ViewModel);
        }

        /// <summary>
        /// Restores Pan for the keyboard, clears row selection and removes every handler added in
        /// OnAppearing except ItemPreviousPage and ItemSaved, which pages pushed on top still need
        /// to reach this page.
        /// </summary>
        protected override void OnDisappearing()
        {
            Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);

            foreach (ItemViewModel item in ViewModel.ItemCollection)
            {
                item.IsSelected = false;
            }

            MessagingCenter.Unsubscribe<ItemViewModel>(this, Messages.OpenItem);
            MessagingCenter.Unsubscribe<ItemViewModel>(this, Messages.MoreItemOptions);
            MessagingCenter.Unsubscribe<ItemViewModel>(this, Messages.CheckPosition);
            MessagingCenter.Unsubscribe<ItemViewModel>(this, Messages.CheckAllPositions);
            MessagingCenter.Unsubscribe<ItemViewModel>(this, Messages.EditItem);
            MessagingCenter.Unsubscribe<ProcessPositionsTypeViewModel>(this, Messages.ReReadCellar);
            MessagingCenter.Unsubscribe<ProcessPositionsTypeViewModel>(this, Messages.ResetItems);
            // Uses the same parent-item test as OnAppearing so the message that was actually
            // subscribed is the one removed.
            MessagingCenter.Unsubscribe<ProcessPositionsTypeViewModel, ItemViewModel>(this,
                !string.IsNullOrWhiteSpace(ViewModel.ParentItemId) ? Messages.LocateChildItem : Messages.LocateItem);
            MessagingCenter.Unsubscribe<ItemViewModel>(this, Messages.MultiSelectionModeState);
            MessagingCenter.Unsubscribe<ApplicationBase>(this, Messages.OperationsInLocalDb);
            MessagingCenter.Unsubscribe<ApplicationBase>(this, Messages.NeedSync);
            MessagingCenter.Unsubscribe<ProcessPositionsTypeViewModel, ItemViewModel>(this, Messages.ItemsDirectionScroll);
            MessagingCenter.Unsubscribe<ApplicationBase>(this, Messages.NewItemsAdded);
            
            base.OnDisappearing();
        }
        
        /// <summary>
        /// Removes the subscriptions that survive OnDisappearing, including the UWP parent-reread
        /// message, whose name is rebuilt from the position type.
        /// </summary>
        public override void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<List<string>>(this, Messages.ItemPreviousPage);
            MessagingCenter.Unsubscribe<ItemViewModel>(this, Messages.ItemSaved);

            string requestReReadParentMessage = $"RereadParentItem{ViewModel.PositionType}";
            MessagingCenter.Unsubscribe<ItemViewModel>(this, requestReReadParentMessage);
            
            HierarchyNavigation?.UnubscribeParentToRereadEvents(this);
            
            base.UnsubscribeFromMessages();
        }

        /// <summary>
        /// Navigation stays locked while the row menu is handled, so a second tap cannot push
        /// another page, and is unlocked with the argument 500 afterwards.
        /// </summary>
        private void initializeMoreItemOptionsHandler()
        {
            MessagingCenter.Subscribe<ItemViewModel>(this, Messages.MoreItemOptions,  async sender =>
            {
                Navigation.LockNavigation();
                
                await moreItemOptionsHandler(sender);

                Navigation.UnLockNavigation(500);
            });
        }

        /// <summary>
        /// Shows the row's action menu and runs the chosen action; the Busy scope on the row
        /// returns at once for a second request on the same row.
        /// </summary>
        private async Task moreItemOptionsHandler(ItemViewModel itemViewModel)
        {
            if (itemViewModel.IsBusy)
            {
                return;
            }

            using (new Busy(itemViewModel))
            {
                string itemKey = itemViewModel.KeyValue;
                Dictionary<string, string> menuActions = itemViewModel.MenuActions;
                ProcessItemProperties properties = ViewModel.ItemProperties;

                if (menuActions.Any())
                {
                    string result = await DisplayActionSheet(WmsResources.ChooseAction, WmsResources.Cancel,
                        null, menuActions.Keys.ToArray());

                    // Cancel or an empty answer ends the handler without doing anything.
                    if (result.CompareEx(WmsResources.Cancel) || string.IsNullOrWhiteSpace(result))
                    {
                        return;
                    } 
                    
                    // Opening children sends a level-specific message, for example a row at level
                    // 1 sends OpenChildItems2, so only the page one level down reacts.
                    if (result.CompareEx(WmsResources.OpenChildren))
                    {
                        Navigation.UnLockNavigation(0);
                        MessagingCenter.Send(itemViewModel, $"OpenChildItems{itemViewModel.Level + 1}");
                    }

                    // Navigation is unlocked before opening the edit page, because the outer
                    // handler only unlocks after this method has returned.
                    if (result.CompareEx(WmsResources.Edit))
                    {
                        Navigation.UnLockNavigation(0);
                        editItem(itemViewModel);
                    }
                    else if (result.CompareEx(WmsResources.Delete))
                    {
                        var delete = await DisplayAlert(WmsResources.DeleteQuestion, null, WmsResources.Yes, WmsResources.No);

                        if (delete)
                        {
                            // The row is rebuilt as a plain Item carrying the keys the repository
                            // uses to delete it.
                            Item itemToDelete = new Item
                            {
                                Type = itemViewModel.Type,
                                ProcessType = ViewModel.ProcessType,
                                Id = itemViewModel.Id,
                                Title = itemViewModel.Title,
                                DocumentId = itemViewModel.DocumentId,
                                QrCode = itemViewModel.QrCode,
                                AutoCompleteContent = itemViewModel.AutoCompleteContent,
                                Content = itemViewModel.Content,
                                AdditionalKeys = itemViewModel.AdditionalKeys
                            };

                            // Online, a row with a local copy (same QrCode) is deleted only from
                            // the local store; any other row is deleted on the server.
                            if (ApplicationBase.IsNetworkReachable)
                            {
                                var localItemExists = _itemLocalDatabaseRepository
                                                                   .RetrieveItems(itemViewModel.DocumentId, itemViewModel.Type)
                                                                   .Where(item => item.QrCode.CompareEx(itemToDelete.QrCode)).Any();

                                if (localItemExists)
                                {
                                    if (_itemLocalDatabaseRepository.DeleteItem(itemToDelete))
                                    {
                                        ViewModel.ItemCollection.Remove(itemViewModel);
                                        reReadCellar();
                                    }
                                }
                                else
                                {
                                    RequestResult requestResult = await DocumentRepository.DeleteDocumentPosition(itemToDelete);

                                    var deletionResult =
                                        RequestHandler.HandleRequestResult(
                                            new RequestHandlingParameters
                                            {
                                                RequestResult = requestResult,
                                                IsAwaitingClosureOnErrorMessage = true
                                            });

                                    // A null request result and an error each show their own toast
                                    // and leave the row in the list.
                                    if (deletionResult.IsNull)
                                    {
                                        UserDialogs.Instance.Toast(WmsResources.RequestResultIsNull);
                                        return;
                                    }

                                    if (deletionResult.HasError)
                                    {
                                        UserDialogs.Instance.Toast(WmsResources.FailedDeleteDocument);
                                        return;
                                    }

                                    ViewModel.ItemCollection.Remove(itemViewModel);
                                    reReadCellar();
                                }
                                
                                // After any online delete attempt that gets this far, the process
                                // view is asked to refresh.
                                MessagingCenter.Send(ViewModel.ProcessViewModel, Messages.NeedRefreshProcess);

                                return;
                            }
                            
                            //disconnected
                            if (_itemLocalDatabaseRepository.DeleteItem(itemToDelete))
                            {
                                ViewModel.ItemCollection.Remove(itemViewModel);
                                reReadCellar();
                            }
                        }
                    }
                    else if (result.CompareEx(WmsResources.ViewAttachments))
                    {
                        openAttachment(itemViewModel);
                    }
                    else if (result.CompareEx(WmsResources.AddPhoto))
                    {
                        // The camera flow runs under the semaphore; any exception from capture or
                        // upload is swallowed, and finally releases the permit on every path.
                        await _semaphoreSlim.WaitAsync();

                        try
                        {
                            // A null media result means no photo was taken, so nothing is
                            // uploaded.
                            var media = await CameraService.TakePhotoAsync(
                                new StoreCameraMediaOptions
                                {
                                    PhotoSize = Helpers.Settings.PhotoSize,
                                    CompressionQuality = 90
                                });

                            if (media != null)
                            {
                                var filePath = media.Path;

                                // The photo is uploaded against the row's key under the item
                                // source code; only a successful upload is reported with a toast.
                                var upload = await AttachmentHelper.Upload(properties.SourceCode, itemKey, filePath, string.Empty);

                                if (upload)
                                {
                                    UserDialogs.Instance.Toast(WmsResources.PhotoUploaded);
                                }
                            }
                        }
                        catch
                        {
                            // ignored
                        }
                        finally
                        {
                            _semaphoreSlim.Release();
                        }
                    }
                    else if (result.CompareEx(WmsResources.AttachImageFromGallery))
                    {
                        // Picking from the gallery returns null when nothing is chosen, and the
                        // handler then ends without uploading.
                        var media = await CameraService.PickPhotoAsync(new PickMediaOptions
                        {
                            PhotoSize = Plugin.Media.Abstractions.PhotoSize.Large,
                            CompressionQuality = 90
                        });

                        if (media == null)
                        {
                            return;
                        }

                        var filePath = media.Path;

                        var upload = await AttachmentHelper.Upload(properties.SourceCode, itemKey, filePath, string.Empty);

                        if (upload)
                        {
                            UserDialogs.Instance.Toast(WmsResources.PhotoUploaded);
                        }
                    }
                    else
                    {
                        // Any other choice is looked up as a single-row method by its display
                        // name; methods meant for multi-choice are skipped, and a missing method
                        // or empty code ends the handler.
                        Method method = ViewModel.ItemProperties?.Methods?.FirstOrDefault(m => m.Name.CompareEx(result) && !m.AvailableInMultiChoice);

                        if (string.IsNullOrWhiteSpace(method?.Code))
                        {
                            return;
                        }

                        Item itemCallMethod = new Item
                        {
                            Id = itemViewModel.Id,
                            DocumentId = itemViewModel.DocumentId,
                            QrCode = itemViewModel.QrCode,
                            Type = itemViewModel.Type,
                            Title = itemViewModel.Title,
                            ProcessType = ViewModel.ProcessType,
                            Content = itemViewModel.Content,
                            AutoCompleteContent = itemViewModel.AutoCompleteContent,
                            AdditionalKeys = itemViewModel.AdditionalKeys
                        };

                        ItemMethodRequestResult methodResult;
                        // Methods flagged BlockScreen run behind a loading overlay; the others run
                        // without one.
                        if (method.BlockScreen)
                        {
                            methodResult = await Common.Core.Helpers.Extensions.ExecuteWithLoading(
                                DocumentRepository.CallItemMethod(itemCallMethod, method.Code, Helpers.Settings.PrintAddress),
                                Common.Core.Properties.Resources.Execution);
                        }
                        else
                        {
                            methodResult = await DocumentRepository.CallItemMethod(itemCallMethod, method.Code, Helpers.Settings.PrintAddress);
                        }

                        // Errors, messages, label printing and rereads are all handled by the
                        // shared result handler.
                        handleMethodResult(methodResult, itemViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the toolbar buttons in a fixed order; the filter button is added only when filter
        /// fields exist.
        /// </summary>
        private void addButtons()
        {
            tryAddRefreshButton();
            tryAddPositionAdditionButton();
            tryAddEditDocumentButton();
            tryAddMultiChoiceButton();
            setMultiChoiceMenuButton();

            if (ViewModel.ItemProperties?.FilterFields?.Count > 0)
            {
                tryAddFilterList();
            }
        }

        /// <summary>
        /// The filter page's callback only sets _pendingToReRead, so the filtered list is loaded
        /// when this page appears again.
        /// </summary>
        private void tryAddFilterList()
        {
            var filterButton = new ToolbarItem
            {
                Text = WmsResources.Filter,
                Icon = Device.RuntimePlatform == Device.UWP ? "filter_list.png" : "filter_list_white.png"
            };

            filterButton.Clicked += (sender, args) =>
            {
                // A busy view model ignores the click, and Busy marks it busy while the filter
                // page is pushed, so repeated taps open one page.
                if (ViewModel.IsBusy)
                {
                    return;
                }

                using (new Busy(ViewModel))
                {
                    var filterViewModel = new FilterViewModel(ViewModel.ItemProperties.FilterFields, ViewModel.AdditionalFilter, null,
                        new Item
                        {
                            Type = ViewModel.PositionType,
                            ProcessType = ViewModel.ProcessType
                        });

                    Navigation.SmartPush(new FilterPage(filterViewModel, () => { _pendingToReRead = true; }, ViewModel, null), true);
                }
            };

            ToolbarItems.Add(filterButton);
        }

        /// <summary>
        /// The refresh button exists only on UWP and resets the whole list.
        /// </summary>
        private void tryAddRefreshButton()
        {
            if (Device.RuntimePlatform != Device.UWP)
            {
                return;
            }

            var refreshButton = new ToolbarItem
            {
                Text = WmsResources.Refresh,
                Icon = "refresh_white.png"
            };

            refreshButton.Clicked += (sender, args) => { ViewModel.ResetItemsCommand.Execute(null); };

            ToolbarItems.Add(refreshButton);
        }

        private void tryAddPositionAdditionButton()
        {
            // Only an explicit CanAdd of false hides the add button, so missing properties or
            // access parameters still show it; a read-only process always hides it.
            if (ViewModel.ItemProperties?.AccessParams?.CanAdd == false || ViewModel.ProcessViewModel.IsReadOnly)
            {
                return;
            }

            var addPositionButton = new ToolbarItem
            {
                Text = WmsResources.AddPosition,
                Icon = "plus.png"
            };

            addPositionButton.Clicked += (sender, args) =>
            {
                if (ViewModel.IsBusy)
                {
                    return;
                }

                using (new Busy(ViewModel))
                {
                    // A new row uses Id "0" and add mode, taking document, keys, type, title and
                    // parent from the page.
                    var newItemViewModel = new ItemViewModel(new Item
                    {
                        Id = "0",
                        DocumentId = ViewModel.DocumentId,
                        AdditionalKeys = ViewModel.AdditionalKeys,
                        Type = ViewModel.PositionType,
                        Title = ViewModel.Title,
                        ParentItemId = ViewModel.ParentItemId,
                        ParentItemType = ViewModel.ParentItemType,
                        Description = string.Empty,
                        DescriptionInGrid = new List<FieldDescriptionInGrid>(),
                        ProcessType = ViewModel.ProcessType
                    }, Helpers.Settings.EditMode.Add)
                    {
                        Level = ViewModel.Level
                    };

                    var itemProperties = ViewModel.ItemProperties;
                    if (itemProperties != null)
                    {
                        newItemViewModel.AccessParams = itemProperties.AccessParams;
                        newItemViewModel.ContentFields = itemProperties.Fields.ToDictionary(
                            f => string.IsNullOrEmpty(f.FieldsAlias) ? f.Code.ToUpper() : f.FieldsAlias.ToUpper(),
                            f => f);
                    }

                    // After the edit page closes, the list is marked for reload and the process
                    // view is asked to refresh.
                    Navigation.SmartPush(new ItemEditPage(newItemViewModel, () =>
                    {
                        _pendingToReRead = true;
                        MessagingCenter.Send(ViewModel.ProcessViewModel, Messages.NeedRefreshProcess);
                    }, null, ""), true);
                }
            };

            ToolbarItems.Add(addPositionButton);
        }

        private void tryAddEditDocumentButton()
        {
            // Editing the document is offered only on the top level, when the document may be
            // edited and the process is not read-only.
            if (!ViewModel.AccessParams.CanEdit || !string.IsNullOrWhiteSpace(ViewModel.ParentItemId) || ViewModel.ProcessViewModel.IsReadOnly)
            {
                return;
            }

            var editDocumentButton = new ToolbarItem
            {
                Text = WmsResources.EditDocument,
                Icon = "newhub.png"
            };

            editDocumentButton.Clicked += (sender, args) =>
            {
                if (ViewModel.IsBusy)
                {
                    return;
                }

                using (new Busy(ViewModel))
                {
                    // Edit mode is set on the shared process view model before its edit page is
                    // pushed.
                    ViewModel.ProcessViewModel.EditMode = Helpers.Settings.EditMode.Edit;
                    Navigation.SmartPush(new ProcessEditPage(ViewModel.ProcessViewModel), true);
                }
            };

            ToolbarItems.Add(editDocumentButton);
        }

        /// <summary>
        /// The multi-choice toggle is offered only when the access parameters explicitly allow it;
        /// a null or false value leaves it out.
        /// </summary>
        private void tryAddMultiChoiceButton()
        {
            if (ViewModel.ItemProperties?.AccessParams?.HasMultiChoice != true)
            {
                return;
            }

            var multiChoiceButton = new ToolbarItem
            {
                Text = WmsResources.MultiChoice,
                Icon = "multi_choice.png"
            };

            // Toggles the row check buttons, then adds or removes the selection-menu button to
            // match, and reports the new state in a toast.
            multiChoiceButton.Clicked += (sender, args) =>
            {
                bool showMultiChoiceButtons = !ViewModel.ShowMultiChoiceButtons;
                ViewModel.ShowMultiChoiceButtons = showMultiChoiceButtons;
                setMultiChoiceMenuButton();

                string state = showMultiChoiceButtons ? WmsResources.Enabled : WmsResources.Disabled;
                UserDialogs.Instance.Toast($"{state} {WmsResources.MultiSelectionMode}");
            };

            ToolbarItems.Add(multiChoiceButton);
        }

        /// <summary>
        /// Runs the same toggle as the toolbar button when a row sends the message; the row itself
        /// is not used.
        /// </summary>
        private void setMultiselectionMode(ItemViewModel itemViewModel)
        {
            if (ViewModel.ItemProperties?.AccessParams?.HasMultiChoice != true)
            {
                return;
            }

            bool showMultiChoiceButtons = !ViewModel.ShowMultiChoiceButtons;
            ViewModel.ShowMultiChoiceButtons = showMultiChoiceButtons;
            setMultiChoiceMenuButton();

            string state = showMultiChoiceButtons ? WmsResources.Enabled : WmsResources.Disabled;
            UserDialogs.Instance.Toast($"{state} {WmsResources.MultiSelectionMode}");
        }

        /// <summary>
        /// The caller locked navigation before this runs, so every exit path unlocks it.
        /// </summary>
        private async void multiChoiceMenuButtonClicked()
        {
            // The action sheet lists the multi-choice menu keys; cancel or an empty answer unlocks
            // and returns.
            string result = await DisplayActionSheet(WmsResources.ChooseAction, WmsResources.Cancel,
                null, ViewModel.MultipleChoiceMenuActions.Keys.ToArray());

            if (result.CompareEx(WmsResources.Cancel) || string.IsNullOrWhiteSpace(result))
            {
                Navigation.UnLockNavigation(150);
                return;
            }

            // A missing key leaves code null, which the check below treats like an empty code.
            ViewModel.MultipleChoiceMenuActions.TryGetValue(result, out var code);

            if (string.IsNullOrWhiteSpace(code))
            {
                Navigation.UnLockNavigation(500);
                return;
            }

            // Only checked rows are sent, each rebuilt as an Item with the keys the method call
            // needs.
            var positions = ViewModel.ItemCollection.Where(i => i.IsChecked).Select(checkedItemViewModel =>
                    new Item
                    {
                        Id = checkedItemViewModel.Id,
                        DocumentId = checkedItemViewModel.DocumentId,
                        Type = checkedItemViewModel.Type,
                        ProcessType = ViewModel.ProcessType,
                        Title = checkedItemViewModel.Title,
                        ParentItemId = checkedItemViewModel.ParentItemId,
                        TimeStamp = checkedItemViewModel.Time,
                        Content = checkedItemViewModel.Content,
                        AutoCompleteContent = checkedItemViewModel.AutoCompleteContent,
                        AdditionalKeys = checkedItemViewModel.AdditionalKeys
                    })
                .ToList();

            // The method is matched by code and must be available for multi-choice; otherwise
            // navigation is unlocked and nothing runs.
            var method = ViewModel.ItemProperties?.Methods?.FirstOrDefault(m => m.Code.CompareEx(code) && m.AvailableInMultiChoice);

            if (method == null)
            {
                Navigation.UnLockNavigation(500);
                return;
            }

            // Multi-editing methods open an edit page for the selected rows instead of calling the
            // server directly.
            if (method.AvailableInMultiEditing)
            {
                // With no row checked, the user may run the method for every row in the list;
                // declining unlocks navigation and stops.
                if (positions.Count == 0)
                {

                    var answer = await DisplayAlert(WmsResources.RunMethodForAllRows, null, WmsResources.Yes,
                        WmsResources.No);

                    if (!answer)
                    {
                        Navigation.UnLockNavigation(150);
                        return;
                    }

                    positions = ViewModel.ItemCollection.Select(
                        checkedItemViewModel =>
                            new Item
                            {
                                Id = checkedItemViewModel.Id,
                                DocumentId = checkedItemViewModel.DocumentId,
                                Type = checkedItemViewModel.Type,
                                ProcessType = ViewModel.ProcessType,
                                Title = checkedItemViewModel.Title,
                                ParentItemId = checkedItemViewModel.ParentItemId,
                                TimeStamp = checkedItemViewModel.Time,
                                Content = checkedItemViewModel.Content,
                                AutoCompleteContent = checkedItemViewModel.AutoCompleteContent,
                                AdditionalKeys = checkedItemViewModel.AdditionalKeys
                            }).ToList();
                }

                // Navigation is unlocked before pushing the multi-edit page, since pushing while
                // locked would be blocked.
                Navigation.UnLockNavigation(0);
                callMultiEditPage(positions, method);
            }
            else
            {
                // The same all-rows confirmation applies to methods that run directly on the
                // server.
                if (positions.Count == 0)
                {
                    var answer = await DisplayAlert(WmsResources.RunMethodForAllRows, null, WmsResources.Yes,
                        WmsResources.No);

                    if (!answer)
                    {
                        Navigation.UnLockNavigation(150);
                        return;
                    }

                    positions = ViewModel.ItemCollection.Select(
                        checkedItemViewModel =>
                            new Item
                            {
                                Id = checkedItemViewModel.Id,
                                DocumentId = checkedItemViewModel.DocumentId,
                                Type = checkedItemViewModel.Type,
                                ProcessType = ViewModel.ProcessType,
                                Title = checkedItemViewModel.Title,
                                ParentItemId = checkedItemViewModel.ParentItemId,
                                TimeStamp = checkedItemViewModel.Time,
                                Content = checkedItemViewModel.Content,
                                AutoCompleteContent = checkedItemViewModel.AutoCompleteContent,
                                AdditionalKeys = checkedItemViewModel.AdditionalKeys
                            })
                        .ToList();
                }

                ItemMethodRequestResult methodResult;
                if (method.BlockScreen)
                {
                    methodResult = await Common.Core.Helpers.Extensions.ExecuteWithLoading(
                        DocumentRepository.CallMultipleItemMethod(positions, code, Helpers.Settings.PrintAddress),
                        Common.Core.Properties.Resources.Execution);
                }
                else
                {
                    methodResult = await DocumentRepository.CallMultipleItemMethod(positions, code, Helpers.Settings.PrintAddress);
                }

                // The result is handled against the first checked row; when no row was checked
                // that is null, and the parent reread in handleMethodResult is skipped.
                handleMethodResult(methodResult, ViewModel.ItemCollection.FirstOrDefault(i => i.IsChecked));
            }

            // Unlocks on the success path of both branches, so the multi-edit branch is unlocked
            // here a second time.
            Navigation.UnLockNavigation(500);
        }

        /// <summary>
        /// Adds the selection-menu button when multi-choice is on and menu actions exist; otherwise
        /// removes the button found by its text, if any.
        /// </summary>
        private void setMultiChoiceMenuButton()
        {
            if (ViewModel.ShowMultiChoiceButtons && ViewModel.MultipleChoiceMenuActions.Any())
            {
                var multiChoiceButton = new ToolbarItem
                {
                    Text = WmsResources.SelectionMenu,
                    Icon = "more.png"
                };

                // The lock is taken before the asynchronous menu starts, and
                // multiChoiceMenuButtonClicked releases it on each exit.
                multiChoiceButton.Clicked += (sender, args) =>
                {
                    Navigation.LockNavigation();
                    multiChoiceMenuButtonClicked();
                };

                ToolbarItems.Add(multiChoiceButton);
            }
            else
            {
                var exitMultiChoiceButton = ToolbarItems.FirstOrDefault(n => n.Text.CompareEx(WmsResources.SelectionMenu));
                if (exitMultiChoiceButton != null)
                {
                    ToolbarItems.Remove(exitMultiChoiceButton);
                }
            }
        }

        /// <summary>
        /// Opens the edit page in multi-edit mode for the given rows, using a placeholder row with
        /// Id "0" that only carries page-level keys.
        /// </summary>
        private void callMultiEditPage(List<Item> items, Method method)
        {
            var multiEditItemViewModel = new ItemViewModel(new Item
            {
                Id = "0",
                DocumentId = ViewModel.DocumentId,
                AdditionalKeys = ViewModel.AdditionalKeys,
                Type = ViewModel.PositionType,
                Title = ViewModel.Title,
                ParentItemId = ViewModel.ParentItemId,
                ParentItemType = ViewModel.ParentItemType,
                Description = string.Empty,
                DescriptionInGrid = new List<FieldDescriptionInGrid>(),
                ProcessType = ViewModel.ProcessType
            }, Helpers.Settings.EditMode.MultiEdit)
            {
                Level = ViewModel.Level
            };

            var itemProperties = ViewModel.ItemProperties;
            if (itemProperties != null)
            {
                multiEditItemViewModel.AccessParams = itemProperties.AccessParams;

                // Only fields listed by the method appear, matched by alias first and then by
                // code, and keyed in upper case; a field listed under alias qty appears as QTY.
                var contentFields = new Dictionary<string, ContentField>();
                var fieldsForMultiEditing = method.FieldsListForMultiEditing;

                foreach (var field in itemProperties.Fields)
                {
                    if (fieldsForMultiEditing.Contains(field.FieldsAlias))
                    {
                        contentFields.Add(field.FieldsAlias.ToUpper(), field);
                    }
                    else if (fieldsForMultiEditing.Contains(field.Code))
                    {
                        contentFields.Add(field.Code.ToUpper(), field);
                    }
                }

                multiEditItemViewModel.ContentFields = contentFields;
            }

            // The edit page receives the rows and the method code; when it closes, the list is
            // marked for reload and the process view is refreshed.
            Navigation.SmartPush(new ItemEditPage(multiEditItemViewModel, () =>
            {
                _pendingToReRead = true;
                MessagingCenter.Send(ViewModel.ProcessViewModel, Messages.NeedRefreshProcess);
            }, items, method.Code), true);
        }

        /// <summary>
        /// Loads the row's attachments by key and source code and opens them in a documentation
        /// page titled with the row Id; a null or empty answer shows a toast instead.
        /// </summary>
        private async void openAttachment(ItemViewModel item)
        {
            if (item == null)
            {
                return;
            }

            var properties = ViewModel.ItemProperties;
            var keyValue = item.KeyValue;

            List<Attachment> attachments = await OriginalRepository.LoadOriginals(keyValue, properties.SourceCode)
                .ExecuteWithLoading(WmsResources.Loading);

            if (attachments == null)
            {
                UserDialogs.Instance.Toast(WmsResources.NoAttachments);
                return;
            }

            var attachmentViewModels = attachments
                .Select(attachment => new AttachmentViewModel(attachment, keyValue, properties.SourceCode))
                .ToList();

            if (attachmentViewModels.Any())
            {
                var title = string.Format(WmsResources.AttachmentsTo, item.Id);
                // Navigation is unlocked before the push because the menu handler that locked it
                // is still running.
                Navigation.UnLockNavigation(0);
                Navigation.SmartPush(new TaskDocumentationPage(attachmentViewModels, title), false);
            }
            else
            {
                UserDialogs.Instance.Toast(WmsResources.NoAttachments);
            }
        }

        /// <summary>
        /// Rebuilds the totals grid under the list from the cellar rules and the current rows; with
        /// no rules the grid stays hidden.
        /// </summary>
        private void reReadCellar()
        {
            CellarGrid.IsVisible = false;

            if (ViewModel.CellarRuleList == null || !ViewModel.CellarRuleList.Any())
            {
                return;
            }

            var cellarRules = ViewModel.CellarRuleList;

            CellarGrid.Children.Clear();
            CellarGrid.RowDefinitions.Clear();

            int row = 0;

            try
            {
                // Each aggregated line becomes a row with its name in column 0 and its value in
                // column 1; an exception stops the loop, keeps the rows added so far and still
                // shows the grid.
                foreach (var cellarLine in CellarAggregator.GetCellarText(cellarRules, ViewModel.ItemCollection.Cast<IItem>().ToList()))
                {
                    CellarGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    var nameLabel = new Label { Text = cellarLine.Item1, HorizontalTextAlignment = TextAlignment.Start };
                    var valueLabel = new Label { Text = cellarLine.Item2, HorizontalTextAlignment = TextAlignment.Start };

                    CellarGrid.Children.Add(nameLabel, 0, row);
                    CellarGrid.Children.Add(valueLabel, 1, row);

                    row++;
                }
            }
            catch (Exception)
            {
            }

            CellarGrid.IsVisible = true;
        }

        /// <summary>
        /// Read-only rows open in view mode and the rest in edit mode; on return the list is marked
        /// for reload and this one row is reread.
        /// </summary>
        private void editItem(ItemViewModel itemViewModel)
        {
            itemViewModel.EditMode = itemViewModel.IsReadOnly ? Helpers.Settings.EditMode.View : Helpers.Settings.EditMode.Edit;

            Navigation.SmartPush(new ItemEditPage(itemViewModel, async () =>
            {
                _pendingToReRead = true;
                await reReadSingleItem(itemViewModel).ExecuteWithLoading("");
            }, null, ""), true);
        }

        /// <summary>
        /// Shared handling of method results: errors stop here, then a success toast, optional
        /// label printing and, when asked, a reread of the list, the parent row and the process.
        /// </summary>
        private async void handleMethodResult(ItemMethodRequestResult methodResult, ItemViewModel itemViewModel)
        {
            var result = RequestHandler.HandleRequestResult(
                new RequestHandlingParameters
                {
                    RequestResult = methodResult,
                    IsAwaitingClosureOnErrorMessage = true
                });

            // An error is shown by the request handler with IsAwaitingClosureOnErrorMessage set,
            // and nothing else follows.
            if (result.HasError)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(methodResult.SuccessMessage))
            {
                UserDialogs.Instance.Toast(methodResult.SuccessMessage);
            }

            string zplLabel = methodResult.ZplLabel;

            // Printing happens only when the result carries a non-blank ZPL label.
            if (!string.IsNullOrWhiteSpace(zplLabel))
            {
                var zplPrint = new ZplPrint();
                // The short pause lets the result toast appear before printing starts.
                await Task.Delay(50);
                // Print type WF sends the label over Wi-Fi (TCP) to the print address; any other
                // type prints over Bluetooth.
                if (Common.ZplPrinting.Helpers.Settings.PrintType == "WF")
                {
                    zplPrint.PrintTcp(Common.ZplPrinting.Helpers.Settings.PrintAddress, zplLabel);
                }
                else
                {
                    await zplPrint.PrintBluetooth(zplLabel);
                }
            }

            // A reread starts the list refresh; the parent page is told to reread only when this
            // row has a parent, using a message named after the parent item type.
            if (methodResult.ReRead)
            {
                ItemsListView.BeginRefresh();

                var rereadParentMessage = $"SendMessageRereadParentItem{ViewModel.ParentItemType}";

                if (!string.IsNullOrEmpty(itemViewModel?.ParentItemId))
                {
                    MessagingCenter.Send(itemViewModel, rereadParentMessage);
                }

                MessagingCenter.Send(ViewModel.ProcessViewModel, Messages.NeedRefreshProcess);
            }
        }

        #region Table row

        /// <summary>
        /// Runs for each row that scrolls into view: it drives the scroll-direction button and
        /// loads older rows once the last row appears.
        /// </summary>
        private void onItemsAppearing(object sender, ItemVisibilityEventArgs e)
        {
            ItemViewModel currentItem = e.Item as ItemViewModel;

            int index = ViewModel.ItemCollection.IndexOf(currentItem);

            // When the eighth row (index 7) appears, the search field loses focus so the keyboard
            // closes while scrolling.
            if (index == 7)
            {
                EntrySearchText.Unfocus();
            }

            // The scroll button only updates more than three seconds after the last load, so rows
            // appearing during a load do not flip it.
            if ((DateTime.Now - _lastDateTimeOnLoading).TotalSeconds > 3f)
            {
                // A rising index means scrolling down: previous index 10 and current 11 show the
                // down arrow and set Finish; current 9 shows the up arrow and sets Start.
                if (index >= _previousItemIndex)
                {
                    ButtonItemsScroll.IsVisible = true;
                    ButtonItemsScroll.Image = "down_white.png";
                    ViewModel.ScrollTo = Helpers.Settings.DirectionScroll.Finish;
                }
                else
                {
                    ButtonItemsScroll.IsVisible = true;
                    ButtonItemsScroll.Image = "up_white.png";

                    ViewModel.ScrollTo = Helpers.Settings.DirectionScroll.Start;
                }

                if (Device.RuntimePlatform == Device.UWP)
                {
                    ButtonItemsScroll.HeightRequest = 50;
                    ButtonItemsScroll.WidthRequest = 50;
                }
                else
                {
                    ButtonItemsScroll.HeightRequest = 80;
                    ButtonItemsScroll.WidthRequest = 68;
                }
            }

            // The same index twice means the list is not moving, so the button is hidden.
            if (index == _previousItemIndex)
            {
                ButtonItemsScroll.IsVisible = false;
            }

            _previousItemIndex = index;

            var model = BindingContext as TimelineViewModelBase<ItemViewModel>;

            if (model == null)
            {
                return;
            }

            var items = ItemsListView.ItemsSource as IList;

            double timerSecond = (DateTime.Now - _lastDateTimeOnLoading).TotalSeconds;

            // Loading needs a list source, a timestamp that is not reset, at least four seconds
            // since the last load, more data and the last row in view; after a reset the first
            // appearing row only starts the clock.
            if (items == null || _lastDateTimeOnLoading == DateTime.MinValue || timerSecond < 4f || 
                !model.HasMoreData || e.Item != items[items.Count - 1])
            {
                if (_lastDateTimeOnLoading == DateTime.MinValue)
                {
                    _lastDateTimeOnLoading = DateTime.Now;
                }

                return;
            }

            // A busy view model skips this load; a later appearance of the last row can try again.
            if (model.IsBusy)
            {
                return;
            }
            
            BatchBegin();
            model.LoadPreviousElementsCommand.Execute(null);
            BatchCommit();

            _lastDateTimeOnLoading = DateTime.Now;
        }

        #endregion

        private void itemsListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection removes the highlight and lets the same row be tapped again.
            ItemsListView.SelectedItem = null;
        }

        /// <summary>
        /// Enter in the scan entry handles the text at once; the entry is cleared only when the
        /// handler reports success, so a failed scan stays visible.
        /// </summary>
        private async void onScanEntryCompleted(object sender, EventArgs e)
        {
            bool handled = _inputedQrText != null;

            if (handled)
            {
                handled = await ViewModel.HandleScanResult(_inputedQrText.Text);
            }

            if (handled)
            {
                _inputedQrText.Text = string.Empty;
            }
        }

        /// <summary>
        /// Separates scanner input from typing: deletions are ignored, and so is a single character
        /// arriving more than 100 ms after the previous change.
        /// </summary>
        private void onScanEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var now = DateTime.Now;
            double elapsedMilliseconds = (now - _lastScanTextChanged).TotalMilliseconds;
            _lastScanTextChanged = now;

            int addedLength = e.NewTextValue.Length - (e.OldTextValue == null ? 0 : e.OldTextValue.Length);

            if (addedLength < 0)
            {
                return;
            }

            if (addedLength == 1 && elapsedMilliseconds > 100)
            {
                return;
            }

            // Exchange installs the new source and returns the old one, which is cancelled so its
            // pending wait never reaches the scan handler.
            Interlocked.Exchange(ref _cancellationTokenSource, new CancellationTokenSource()).Cancel();

            // Characters arriving 20 ms apart keep restarting the wait, so the scan is handled 2.5
            // seconds after the last one; cancelled waits are skipped, and the handler runs on the
            // captured UI context.
            Task.Delay(TimeSpan.FromSeconds(2.5), _cancellationTokenSource.Token).ContinueWith(async task =>
                {
                    await ViewModel.HandleScanResult(_inputedQrText.Text);
                }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion,
                TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Reacts only when the search text is cleared: "abc" to "" resets the search, while "ab"
        /// to "abc" and "" to "" do nothing.
        /// </summary>
        private void onSearchBarTextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != string.Empty || e.OldTextValue == string.Empty)
            {
                return;
            }

            // The action is started on the thread pool, but it posts its work back to the main
            // thread.
            Task.Run(searchBarChange());
        }

        private void EntrySearchText_OnSearchButtonPressed(object sender, EventArgs e)
        {
            Task.Run(searchBarChange());
        }

        /// <summary>
        /// Builds the action that copies the search text to the view model on the main thread and
        /// resets the list; a missing search bar sets the search text to null.
        /// </summary>
        private Action searchBarChange()
        {
            return () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ViewModel.SearchText = _entrySearchText?.Text;
                    ViewModel.ResetItemsCommand.Execute(null);
                });
            };
        }
    }
}
