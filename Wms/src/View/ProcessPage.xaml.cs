/*
 * Shows the list of processes of one type and routes the user's actions on it. The constructor
 * wires the header controls and subscribes to messages that mark the list for a full reload or a
 * single-item reread. OnLoaded loads the documents, builds the item template and toolbar buttons,
 * and hooks paging. OnAppearing subscribes the handlers used while the page is shown, and
 * OnDisappearing removes all of them except ProcessPreviousPage, which UnsubscribeFromMessages
 * drops along with ProcessSaved. The shared _lastDateTimeOnLoading timestamp spaces paging loads
 * at least three seconds apart. Setting it to DateTime.MinValue marks a fresh read, whose first
 * paging trigger only restarts the clock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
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
using Plugin.Media.Abstractions;
using Wms.Helpers;
using Wms.Model;
using Wms.Repository;
using Wms.Resources;
using Wms.Tools;
using Wms.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Messages = Wms.Tools.Messages;

#pragma warning disable 1591

namespace Wms.View
{
    public partial class ProcessPage
    {
        private Grid _gridDescription;
        /// <summary>
        /// Set by the ProcessAdded message and by the filter page callback. OnAppearing consumes it
        /// to run one full reload when the page is shown again, then clears it.
        /// </summary>
        private bool _pendingToReRead = false;
        /// <summary>
        /// Set together with _pendingToRefreshProcess by NeedRefreshProcess. If several messages
        /// arrive while the page is hidden, only the last item is kept and reread.
        /// </summary>
        private ProcessViewModel _processToRefresh;
        private bool _pendingToRefreshProcess;
        private int _processCollectionCount;
        /// <summary>
        /// Index of the item last reported by onProcessAppearing. The next appearing index is
        /// compared with it to tell whether the list is moving down or up.
        /// </summary>
        private int _previousProcessIndex;
        /// <summary>
        /// Both controls are looked up by name in the list header. They stay null when the header
        /// is not a View, which is why most uses go through null checks.
        /// </summary>
        private MinimalSearchBar _entrySearchText;
        private ExtendedEntry _inputedQrText;
        /// <summary>
        /// Copied from the view model's Type at construction and not changed afterwards.
        /// </summary>
        public string ProcessType { get; }

        public ProcessPage(ProcessesViewModel processesViewModel)
            : base(processesViewModel)
        {
            ProcessType = processesViewModel.Type;
            InitializeComponent();
            // The named header controls are looked up only when the header is a View; otherwise
            // the header fields keep their default null.
            var header = ProcessListView.Header as Xamarin.Forms.View;

            if (header != null)
            {
                // Bindings inside the header resolve against the page's view model.
                header.BindingContext = ViewModel;
                
                var processHeaderList = header.FindByName<Grid>("ProcessHeaderList");

                _entrySearchText = header.FindByName<MinimalSearchBar>("EntrySearchText");
                _inputedQrText = header.FindByName<ExtendedEntry>("InputedQrText");
                var scanQrCodeButton = header.FindByName<BlueButton>("ScanQrCodeButton");

                // The whole header row is collapsed when the search bar, the scan entry and the
                // scan button are all hidden, so an empty row takes no space.
                if (!_entrySearchText.IsVisible && !_inputedQrText.IsVisible && !scanQrCodeButton.IsVisible)
                {
                    processHeaderList.IsVisible = false;
                }
            }
            
            // Scrolling starts in the Start direction, and the scroll button stays hidden until
            // onProcessAppearing sees the list move.
            ViewModel.ScrollTo = Helpers.Settings.DirectionScroll.Start;
            ButtonProcessScroll.IsVisible = false;
            
            // Only raises a flag; the reload itself waits for OnAppearing, that is, until the user
            // comes back to this page.
            MessagingCenter.Subscribe<ProcessViewModel>(this, Messages.ProcessAdded, (processViewModel) =>
            {
                _pendingToReRead = true;
            });
            
            // Remembers which item to reread; OnAppearing performs the reread and clears the flag.
            MessagingCenter.Subscribe<ProcessViewModel>(this, Messages.NeedRefreshProcess, (processViewModel) =>
            {
                _pendingToRefreshProcess = true;
                _processToRefresh = processViewModel;
            });

            // Subscribed here rather than in OnAppearing, so a save is applied even while another
            // page is on top. It is removed only in UnsubscribeFromMessages.
            MessagingCenter.Subscribe<ProcessViewModel>(this, Messages.ProcessSaved, async (processViewModel) =>
            {
                await reReadSingleProcess(processesViewModel, processViewModel);
            });
        }

        /// <summary>
        /// Replaced on every fast input burst in onScanEntryTextChanged. Cancelling the replaced
        /// source drops the delayed scan that burst had scheduled.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Local store used when the network is unreachable, for reading, saving and deleting
        /// documents.
        /// </summary>
        private readonly DocumentLocalDatabaseRepository _documentsLocalDatabaseRepository = DocumentLocalDatabaseRepository.Instance;

        /// <summary>
        /// Re-reads a single process and replaces it in the process collection
        /// </summary>
        /// <param name="processesViewModel"></param>
        /// <param name="processViewModel"></param>
        /// <returns></returns>
        private async Task reReadSingleProcess(ProcessesViewModel processesViewModel, ProcessViewModel processViewModel)
        {
            if (string.IsNullOrWhiteSpace(processViewModel.Id))
            {
                // Some list displays all states of process Id, and the user can double-click on them to see details. 
                // Perform a full reread in this case.
                ViewModel.ResetDocumentsCommand.Execute(null);
                return;
            }

            // Narrows the request to one document by its type code and id.
            var processRetrieveParams = new ProcessRetrieveParams
            {
                ProcessTypeCode = processViewModel.Type,
                DocumentId = processViewModel.Id
            };

            List<Process> newProcessList;
            // Starts as an empty result, so the property lookup further down is safe offline and
            // when the server call returns null.
            ProcessCollectionRequestResult processCollectionRequestResult = new ProcessCollectionRequestResult();

            // Online, the server is asked for just this document, and a null answer becomes an
            // empty result. Offline, the local store returns every document of the type, which is
            // why matching below differs by mode.
            if (ApplicationBase.IsNetworkReachable)
            {
                var operationResult = await DocumentRepository.GetDocumentsList(processRetrieveParams) ?? new ProcessCollectionRequestResult();
                processCollectionRequestResult = operationResult;

                newProcessList = operationResult.ProcessesList;
            }
            else
            {
                newProcessList = _documentsLocalDatabaseRepository.RetrieveDocuments(processRetrieveParams.ProcessTypeCode);
            }

            // Remove the updated item
            if (newProcessList == null || !newProcessList.Any())
            {
                // An empty answer is taken to mean the document no longer exists, so it is dropped
                // from the list.
                ViewModel.ProcessCollection.Remove(processViewModel);
                return;
            }

            // Get the updated item
            Process updatedProcess = ApplicationBase.IsNetworkReachable
                ? newProcessList.FirstOrDefault(p => p.Id.CompareEx(processViewModel.Id))
                : newProcessList.FirstOrDefault(p => p.QrCode.CompareEx(processViewModel.QrCode) && p.Type.CompareEx(processesViewModel.Type));

            // Online matching uses Id. Offline matching uses QrCode plus type, because records
            // saved by the OperationsInLocalDb handler store the process Id in QrCode. An
            // unmatched item is removed.
            if (updatedProcess == null)
            {
                ViewModel.ProcessCollection.Remove(processViewModel);
                return;
            }

            // Create the updated view model
            var updatedProcessViewModel = new ProcessViewModel(updatedProcess)
            {
                AccessParams = ViewModel.ProcessProperties.AccessParams,
                ContentFields = ViewModel.ProcessProperties.Fields.ToDictionary(f => string.IsNullOrEmpty(f.FieldsAlias) ? f.Code.ToUpper() : f.FieldsAlias.ToUpper(), f 
                                        => f),
                Methods = ViewModel.ProcessProperties.Methods,
                IsReadOnly = updatedProcess.IsReadOnly,
                ProcessItemProperties = ViewModel.ProcessItemProperties,
                ShowMultiChoiceButton = ViewModel.ShowMultiChoiceButtons,
                IsChecked = processViewModel.IsChecked,
                Title = processViewModel.Title
            };

            // Update view model fields with the returned process properties
            if (ApplicationBase.IsNetworkReachable && processCollectionRequestResult.ProcessesProperties != null && processCollectionRequestResult.ProcessesProperties.TryGetValue(updatedProcessViewModel.Id, out var processProperties))
            {
                // Per-document field properties returned by the server override the page-wide
                // definitions. They use the same key rule as ContentFields: alias if present,
                // otherwise code, upper-cased. For example, an empty alias with code "qty" gives
                // key "QTY". The indexer adds the key or replaces the existing entry.
                foreach (var processProperty in processProperties)
                {
                    var key = string.IsNullOrEmpty(processProperty.FieldsAlias) ? processProperty.Code.ToUpper() : processProperty.FieldsAlias.ToUpper();
                    updatedProcessViewModel.ContentFields[key] = processProperty;
                }
            }

            // Looked up after the awaits above. If the item left the collection meanwhile, for
            // example through a full reset, nothing is replaced.
            var index = ViewModel.ProcessCollection.IndexOf(processViewModel);

            if (index < 0)
            {
                return;
            }

            // Update processViewModel to updatedProcessViewModel in ProcessCollection
            ViewModel.ProcessCollection[index] = updatedProcessViewModel;

            // Reset last reading date
            _lastDateTimeOnLoading = DateTime.MinValue;
        }

        /// <summary>
        /// Paging throttle shared by the scroll and appearing handlers: a load runs only when more
        /// than three seconds have passed since this time. Starting at Now blocks paging in the
        /// first three seconds after construction.
        /// </summary>
        private DateTime _lastDateTimeOnLoading = DateTime.Now;
        /// <summary>
        /// Time of the previous change in the scan entry. onScanEntryTextChanged uses it to tell
        /// single keystrokes from scanner bursts.
        /// </summary>
        private DateTime _lastScanTextChanged = DateTime.Now;

        protected override async void OnLoaded()
        {
            base.OnLoaded();

            await Task.Delay(100);

            // Awaited, so the template, toolbar buttons and cellar below are built from the loaded
            // view model.
            await ViewModel.LoadDocuments(true);
            var pageTuner = new PageTuner();
            
            var processProperties = ViewModel.ProcessProperties;

            // The item template depends on the description format type and the maximum column and
            // row indexes from the process properties.
            ProcessListView.ItemTemplate = pageTuner.TuneDataTemplate(PageListType.Processes, processProperties.DescriptionFormatType, processProperties.MaxColumnIndex, processProperties.MaxRowIndex);

            addProcessButtons();

            // The NeedSync handler subscribed in OnAppearing decides whether the sync toolbar
            // button is shown.
            MessagingCenter.Send(ApplicationBase.Current, Messages.NeedSync);

            reReadCellar();

            // Only UWP goes past this block to focus the scan entry and hook bottom-scroll paging.
            // iOS additionally opens a process when it is selected, and other platforms simply
            // return.
            if (Device.RuntimePlatform != Device.UWP)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    ProcessListView.ItemSelected += (sender, args) =>
                    {
                        (args.SelectedItem as ProcessViewModel)?.OpenProcess.Execute(null);
                    };
                }

                return;
            }

            _inputedQrText?.Focus();

            // A page of older elements is requested only when the items source is an IList, more
            // than three seconds have passed, and more data exists. A busy view model skips the
            // load without restamping the time.
            ProcessListView.ScrolledToBottom += () =>
            {
                if (ProcessListView.ItemsSource is IList && (DateTime.Now - _lastDateTimeOnLoading).TotalSeconds > 3 && ViewModel.HasMoreData)
                {
                    if (ViewModel.IsBusy)
                    {
                        return;
                    }

                    // Stamped before loading, so further bottom events within three seconds are
                    // ignored.
                    _lastDateTimeOnLoading = DateTime.Now;

                    // The load command runs between BatchBegin and BatchCommit, so the page's
                    // updates during it are batched.
                    BatchBegin();

                    ViewModel.LoadPreviousElementsCommand.Execute(null);

                    BatchCommit();
                }
            };
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The Android soft keyboard resizes the window while this page is visible;
            // OnDisappearing switches it back to Pan.
            ApplicationBase.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

            // Marks the located item selected and scrolls it to the top. The scroll is posted to
            // the main thread because the message may come from elsewhere.
            MessagingCenter.Subscribe<ProcessesViewModel, ProcessViewModel>(this, Messages.LocateProcess, (sender, process) =>
            {
                process.IsSelected = true;

                Device.BeginInvokeOnMainThread(() =>
                {
                    ProcessListView.ScrollTo(process, ScrollToPosition.Start, false);
                });
            });
            
            initializeMoreProcessOptionsHandler();

            // Handles a full reload requested while the page was hidden. The timestamp goes to
            // MinValue so onProcessAppearing treats the refilled list as a fresh read.
            // LoadDocuments is not awaited, so reReadCellar works on the collection as it is at
            // that moment.
            if (_pendingToReRead)
            {
                // Reset last reading date
                _lastDateTimeOnLoading = DateTime.MinValue;

                ViewModel.LoadDocuments(false);

                reReadCellar();

                _pendingToReRead = false;
            }

            if (_pendingToRefreshProcess)
            {
                // The reread is posted to the main thread. The flag is cleared right away, before
                // the reread runs.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await reReadSingleProcess(ViewModel, _processToRefresh);
                });

                _pendingToRefreshProcess = false;
            }

            // Keeps the local store in step with connectivity. Offline, every item with IsSync set
            // is written locally. Online, the locally stored records of this type with IsSync set
            // are deleted. Both branches then reload the list without awaiting.
            MessagingCenter.Subscribe<ApplicationBase>(this, Messages.OperationsInLocalDb, (processViewModel) =>
            {
                if (!ApplicationBase.IsNetworkReachable)
                {
                    foreach (var process in ViewModel.ProcessCollection.Where(process => process.IsSync))
                    {
                        // The process Id goes into QrCode; the offline lookup in
                        // reReadSingleProcess matches on this field.
                        var localProcess = new Process
                        {
                            QrCode = process.Id,
                            Type = process.Type,
                            Description = process.Description,
                            DescriptionInGrid = process.DescriptionInGrid,
                            Content = process.Content,
                            StripHexColor = process.StripHexColor,
                            Title = ViewModel.Title,
                            TimeStamp = process.Time,
                            IsSync = process.IsSync
                        };

                        _documentsLocalDatabaseRepository.SaveDocument(localProcess);
                    }
                }
                else
                {
                    var removeList =
                        _documentsLocalDatabaseRepository.RetrieveDocuments(ViewModel.Type).FindAll(process => process.IsSync);

                    foreach (var item in removeList)
                    {
                        _documentsLocalDatabaseRepository.DeleteDocument(item);
                    }
                }

                ViewModel.LoadDocuments(false);
            });
            
            // Online with at least one item whose IsSync is false, the sync button is added once;
            // a button already present is kept. Offline, or when every item has IsSync set, any
            // existing sync button is removed.
            MessagingCenter.Subscribe<ApplicationBase>(this, Messages.NeedSync, (processViewModel) =>
            {
                if (ApplicationBase.IsNetworkReachable)
                {
                    var anyNoSync = ViewModel.ProcessCollection.Any(p => !p.IsSync);

                    // A sync button already shown is kept, so repeated NeedSync adds no second one.
                    if (anyNoSync && ToolbarItems.Any(n => n.Text.CompareEx(WmsResources.SyncData)))
                    {
                        return;
                    }

                    if (anyNoSync)
                    {
                        // The button syncs the processes of this page's type through the document
                        // controller.
                        var documentsController = DocumentController.Instance;

                        var img = Device.RuntimePlatform == Device.iOS ? "refresh.png" : "sync_white.png";

                        var upToolbarItem = new ToolbarItem
                        {
                            Text = WmsResources.SyncData,
                            Icon = img
                        };

                        upToolbarItem.Clicked += (sender, args) =>
                        {
                            documentsController.SyncProcess(ViewModel.Type);
                        };

                        // Elements are refreshed at the moment the sync button is first added.
                        ViewModel.RefreshElementsCommand.Execute(null);
                        ToolbarItems.Add(upToolbarItem);

                        return;
                    }
                }

                var itemToRemove = ToolbarItems.FirstOrDefault(n => n.Text.CompareEx(WmsResources.SyncData));

                if (itemToRemove != null)
                {
                    ToolbarItems.Remove(itemToRemove);
                }
            });
            
            // The requested value is the inverse of the current IsChecked. Without CheckValid the
            // value is flipped locally with no server call. Otherwise the server validates the
            // change, and on error the view model keeps its old value.
            MessagingCenter.Subscribe<ProcessViewModel>(this, Messages.CheckPosition, async processViewModel =>
            {
                bool isCheckedNewValue = !processViewModel.IsChecked;

                if (!processViewModel.AccessParams.CheckValid)
                {
                    // Set checkbox value back without checking
                    processViewModel.IsChecked = isCheckedNewValue;
                    return;
                }

                var operationResult = await DocumentRepository.MultiSelectProcessValid(processViewModel.Process, isCheckedNewValue);
                // RequestHandler reports any error to the user; this handler only reads HasError.
                var result = RequestHandler.HandleRequestResult(new RequestHandlingParameters {RequestResult = operationResult});

                if (result.HasError)
                {
                    // Don't update checkbox value on viewmodel.
					// Assume checkbox changed visual values automatically and uncontrolled.
                    return;
                }

                processViewModel.IsChecked = isCheckedNewValue;

                // ProcessSaved is caught by the constructor's handler, which rereads this one
                // item.
                if (operationResult.ReRead)
                {
                    MessagingCenter.Send(processViewModel, Messages.ProcessSaved);
                }
            });
            
            MessagingCenter.Subscribe<ProcessesViewModel>(this, Messages.ReReadCellar, model =>
            {
                reReadCellar();
            });

            // Scrolls so the given item sits at the end of the visible area.
            MessagingCenter.Subscribe<ProcessesViewModel, ProcessViewModel>(this, Messages.ProcessesDirectionScroll, (sender, process) =>
            {
                ProcessListView.ScrollTo(process, ScrollToPosition.End, false);
            });

            MessagingCenter.Subscribe<ProcessViewModel>(this, Messages.MultiSelectionModeState, onMultiSelectionModeState);

            // Checks every item if at least one is unchecked, otherwise unchecks them all. For
            // example, with three items and one unchecked, all three become checked; sent again,
            // all become unchecked.
            MessagingCenter.Subscribe<ProcessViewModel>(this, Messages.CheckAllPositions, (processViewMdel) =>
            {
                var anyNotChecked = ViewModel.ProcessCollection.Any(i => !i.IsChecked);
                foreach (var process in ViewModel.ProcessCollection)
                {
                    process.IsChecked = anyNotChecked;
                }
            });

            MessagingCenter.Subscribe<ApplicationBase>(this, Messages.NewProcessAdded, (processesViewModel) =>
            {
                // The refresh button is shown only while the view model reports unsaved changes to
                // its processes.
                NeedRefreshButton.IsVisible = ViewModel.ProcessesHasChanges;
            });

            // This one stays registered while the page is hidden, so any earlier registration is
            // dropped first.
            MessagingCenter.Unsubscribe<List<string>>(this, Messages.ProcessPreviousPage);
            // Shows one print page per label, in order. The list is copied first, so removing
            // printed labels leaves the sender's list unchanged. An empty list does nothing.
            MessagingCenter.Subscribe<List<string>>(this, Messages.ProcessPreviousPage, (printLabels) =>
            {
                if (printLabels.Any())
                {
                    var labels = new List<string>(printLabels);

                    // Each print page's callback moves on to the next label.
                    Navigation.SmartPush(new LocalPrintPage(labels.First(), () =>
                    {
                        OpenNextPrintPage(labels);
                    }));
                }
            });
            
            // Marks the next read as fresh for the paging throttle in onProcessAppearing.
            MessagingCenter.Subscribe<ProcessesViewModel>(this, Messages.ResetProcesses, (sender) =>
            {
                // Reset last reading date
                _lastDateTimeOnLoading = DateTime.MinValue;
            });
        }

        /// <summary>
        /// Called from a print page's callback. It drops the label just shown, then pushes the next
        /// one or, when none remain, pops. For ["A","B"]: A's callback leaves ["B"] and pushes B;
        /// B's callback leaves an empty list and calls SmartPop.
        /// </summary>
        private void OpenNextPrintPage(List<string> labels)
        {
            labels.RemoveAt(0);
            
            if (!labels.Any())
            {
                Navigation.SmartPop();
                return;
            }

            Navigation.SmartPush(new LocalPrintPage(labels.First(), () =>
            {
                OpenNextPrintPage(labels);
            }));
        }
        
        protected override void OnIncomingPayload(NotificationPayload payload)
        {
            // Incoming notification payloads are passed to the shared handler together with this
            // page's view model.
            NotificationPayloadWork.OnIncomingProcessesPayloadExec(payload, ViewModel);
        }

        protected override void OnDisappearing()
        {
            // Restores Pan soft-input mode and removes the handlers registered in OnAppearing.
            // ProcessSaved and ProcessPreviousPage stay registered while the page is hidden.
            ApplicationBase.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);

            MessagingCenter.Unsubscribe<ProcessViewModel>(this, Messages.MoreProcessOptions);
            MessagingCenter.Unsubscribe<ProcessViewModel>(this, Messages.CheckPosition);
            MessagingCenter.Unsubscribe<ProcessViewModel>(this, Messages.CheckAllPositions);
            MessagingCenter.Unsubscribe<ProcessesViewModel, ProcessViewModel>(this, Messages.LocateProcess);
            MessagingCenter.Unsubscribe<ProcessesViewModel>(this, Messages.ReReadCellar);
            MessagingCenter.Unsubscribe<ProcessViewModel>(this, Messages.MultiSelectionModeState);
            MessagingCenter.Unsubscribe<ApplicationBase>(this, Messages.OperationsInLocalDb);
            MessagingCenter.Unsubscribe<ApplicationBase>(this, Messages.NeedSync);
            MessagingCenter.Unsubscribe<ProcessesViewModel, ProcessViewModel>(this, Messages.ProcessesDirectionScroll);
            MessagingCenter.Unsubscribe<ProcessesViewModel>(this, Messages.ResetProcesses);
            MessagingCenter.Unsubscribe<ApplicationBase>(this, Messages.NewProcessAdded);

            base.OnDisappearing();
        }

        private void initializeMoreProcessOptionsHandler()
        {
            // Navigation is locked while the chosen action runs and unlocked with a 500 ms delay
            // afterwards. OpenPositions unlocks earlier, on its own.
            MessagingCenter.Subscribe<ProcessViewModel>(this, Messages.MoreProcessOptions, async (sender) =>
            {
                Navigation.LockNavigation();

                await moreProcessOptionsHandler(sender);

                Navigation.UnLockNavigation(500);
            });
        }

        /// <summary>
        /// Shows the item's menu action names in an action sheet and matches the choice against
        /// resource strings. Edit and OpenPositions are tested by separate ifs before the Delete
        /// chain, so after them the chain still runs and ends in the method lookup by name.
        /// </summary>
        private async Task moreProcessOptionsHandler(ProcessViewModel processViewModel)
        {
            var menuActions = processViewModel.MenuActions;
            var processProperties = ViewModel.ProcessProperties;

            if (menuActions.Any())
            {
                var result = await DisplayActionSheet(WmsResources.ChooseAction, WmsResources.Cancel, null, menuActions.Keys.ToArray());

                // Cancel and a dismissed sheet, which returns an empty or whitespace result, both
                // end the handler.
                if (result.CompareEx(WmsResources.Cancel) || string.IsNullOrWhiteSpace(result))
                {
                    return;
                }

                if (result.CompareEx(WmsResources.Edit))
                {
                    editProcess(processViewModel);
                }

                if (result.CompareEx(WmsResources.OpenPositions))
                {
                    //unlock the navigation to open new page
                    Navigation.UnLockNavigation(0);
                    openPositions(processViewModel);
                }

                if (result.CompareEx(WmsResources.Delete))
                {
                    // Deletion goes ahead only after a Yes to the confirmation.
                    var needDeleteQuestion = await DisplayAlert(WmsResources.DeleteQuestion, null, WmsResources.Yes, WmsResources.No);

                    if (!needDeleteQuestion)
                    {
                        return;
                    }

                    // Online, the document is deleted on the server by type and id with its
                    // content. Offline, it is deleted from the local store by type and QrCode.
                    // Either way it leaves the list only on success, and the cellar is then
                    // rebuilt.
                    if (ApplicationBase.IsNetworkReachable)
                    {
                        var operationResult = await DocumentRepository.DeleteDocument(new Process
                        {
                            Type = processViewModel.Type,
                            Id = processViewModel.Id,
                            AutoCompleteContent = processViewModel.AutoCompleteContent,
                            Content = processViewModel.Content
                        });

                        var result1 = RequestHandler.HandleRequestResult(new RequestHandlingParameters { RequestResult = operationResult, IsAwaitingClosureOnErrorMessage = true});

                        // A null request result shows a toast. Other errors were already reported
                        // by RequestHandler.
                        if (result1.IsNull)
                        {
                            UserDialogs.Instance.Toast(WmsResources.RequestResultIsNull);
                            return;
                        }

                        if (result1.HasError)
                        {
                            return;
                        }

                        ViewModel.ProcessCollection.Remove(processViewModel);
                        reReadCellar();
                    }
                    else
                    {
                        var process = new Process
                        {
                            Type = processViewModel.Type,
                            QrCode = processViewModel.QrCode
                        };

                        var operationResult = _documentsLocalDatabaseRepository.DeleteDocument(process);

                        if (!operationResult)
                        {
                            return;
                        }

                        ViewModel.ProcessCollection.Remove(processViewModel);
                        reReadCellar();
                    }
                }
                else if (result.CompareEx(WmsResources.ViewAttachments))
                {
                    openAttachment(processViewModel);
                }
                else if (result.CompareEx(WmsResources.AddPhoto))
                {
                    // Photo capture uses the size from settings and quality 90; a cancelled
                    // capture returns null and ends here. The upload is keyed by the source code
                    // and the item's KeyValue, with an empty media type.
                    var file = await CameraService.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        PhotoSize = Helpers.Settings.PhotoSize,
                        CompressionQuality = 90
                    });

                    if (file == null)
                    {
                        return;
                    }

                    var fileName = file.Path;

                    var res = await AttachmentHelper.Upload(processProperties.SourceCode, processViewModel.KeyValue,
                        fileName, string.Empty);

                    if (!res)
                    {
                        return;
                    }

                    UserDialogs.Instance.Toast(WmsResources.PhotoUploaded);
                }
                else if (result.CompareEx(WmsResources.AddVideo))
                {
                    // Video uses the same upload path, with the media type taken from settings.
                    var file = await CameraService.TakeVideoAsync(new StoreVideoOptions());

                    if (file == null)
                    {
                        return;
                    }

                    var fileName = file.Path;

                    var res = await AttachmentHelper.Upload(processProperties.SourceCode, processViewModel.KeyValue,
                        fileName, Helpers.Settings.MediaType);

                    if (!res)
                    {
                        return;
                    }

                    UserDialogs.Instance.Toast(WmsResources.VideoUploaded);
                }
                else if (result.CompareEx(WmsResources.AttachImageFromGallery))
                {
                    // A picked gallery image is uploaded like a captured photo, but always at
                    // large size.
                    var file = await CameraService.PickPhotoAsync(new PickMediaOptions
                    {
                        PhotoSize = PhotoSize.Large,
                        CompressionQuality = 90
                    });

                    if (file == null)
                    {
                        return;
                    }

                    var fileName = file.Path;

                    var res = await AttachmentHelper.Upload(processProperties.SourceCode, processViewModel.KeyValue,
                        fileName, string.Empty);

                    if (!res)
                    {
                        return;
                    }

                    UserDialogs.Instance.Toast(WmsResources.PhotoUploaded);
                }
                else if (result.CompareEx(WmsResources.RecognizeImage))
                {
                    // The picked image is sent for text recognition only; no process data is
                    // passed with it.
                    var file = await CameraService.PickPhotoAsync(new PickMediaOptions
                    {
                        PhotoSize = PhotoSize.Large,
                        CompressionQuality = 90
                    });

                    if (file == null)
                    {
                        return;
                    }

                    var res = await AttachmentHelper.UploadForOcrRecognizeText(file.Path);

                    if (!res)
                    {
                        return;
                    }

                    UserDialogs.Instance.Toast(WmsResources.PhotoUploaded);
                }
                else
                {
                    // Any other choice is matched by method name, among methods not marked for
                    // multi-choice. No match, or a method without a code, ends the handler.
                    var method = processProperties?.Methods?.FirstOrDefault(m => m.Name.CompareEx(result) && !m.AvailableInMultiChoice);

                    if (string.IsNullOrWhiteSpace(method?.Code))
                    {
                        return;
                    }

                    var process = new Process
                    {
                        Id = processViewModel.Id,
                        Type = processViewModel.Type,
                        Content = processViewModel.Content,
                        AutoCompleteContent = processViewModel.AutoCompleteContent
                    };

                    // Methods flagged BlockScreen run under a loading overlay; others run without
                    // one.
                    if (method.BlockScreen)
                    {
                        var methodResult = await Extensions.ExecuteWithLoading(DocumentRepository.CallProcessMethod(process, method.Code, Helpers.Settings.PrintAddress),
                            Common.Core.Properties.Resources.Execution);

                        handleMethodResult(methodResult);
                    }
                    else
                    {
                        var methodResult = await DocumentRepository.CallProcessMethod(process, method.Code, Helpers.Settings.PrintAddress);
                        
                        handleMethodResult(methodResult);
                    }
                }
            }
        }

        /// <summary>
        /// async void, so callers continue before printing finishes. Errors end processing after
        /// RequestHandler reports them. Otherwise the handler shows any success message, prints any
        /// ZPL label over Bluetooth after a 50 ms pause, and starts a list refresh when ReRead is
        /// set.
        /// </summary>
        private async void handleMethodResult(ProcessMethodRequestResult methodResult)
        {
            var result = RequestHandler.HandleRequestResult(new RequestHandlingParameters { RequestResult = methodResult, IsAwaitingClosureOnErrorMessage = true});

            if (result.HasError)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(methodResult.SuccessMessage))
            {
                UserDialogs.Instance.Toast(methodResult.SuccessMessage);
            }

            var zplLabel = methodResult.ZplLabel;

            if (!string.IsNullOrWhiteSpace(zplLabel))
            {
                var zplPrint = new ZplPrint();

                await Task.Delay(50);

                await zplPrint.PrintBluetooth(zplLabel);
            }

            if (methodResult.ReRead)
            {
                ProcessListView.BeginRefresh();
            }
        }

        /// <summary>
        /// Rebuilds the summary grid from the view model's cellar rules. The grid is hidden first
        /// and stays hidden when there are no rules. Each (label, value) pair becomes one row, so
        /// two pairs fill rows 0 and 1, with labels in column 0 and values in column 1. An
        /// exception stops the rows, and the rows built so far are still shown.
        /// </summary>
        private void reReadCellar()
        {
            CellarGrid.IsVisible = false;

            if (ViewModel.CellarRuleList == null || !ViewModel.CellarRuleList.Any())
            {
                return;
            }

            var cellarRuleList = ViewModel.CellarRuleList;

            CellarGrid.Children.Clear();
            CellarGrid.RowDefinitions.Clear();

            int i = 0;

            try
            {
                // The aggregation runs over the current collection, so the grid must be rebuilt
                // after the collection changes.
                var cellarText = CellarAggregator.GetCellarText(cellarRuleList, ViewModel.ProcessCollection.Cast<IItem>().ToList());

                foreach (var (item1, item2) in cellarText)
                {
                    CellarGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});

                    var cellarLabel = new Label {Text = item1, HorizontalTextAlignment = TextAlignment.Start};
                    var valueLabel = new Label { Text = item2, HorizontalTextAlignment = TextAlignment.Start };

                    CellarGrid.Children.Add(cellarLabel, 0, i);
                    CellarGrid.Children.Add(valueLabel, 1, i);

                    i++;
                }
            }
            catch (Exception)
            {
                // ignored
            }

            CellarGrid.IsVisible = true;
        }

        private void openPositions(ProcessViewModel processViewModel)
        {
            // Opening the positions is left to whichever handler listens for OpenProcess.
            MessagingCenter.Send(processViewModel, Messages.OpenProcess);
        }

        private void editProcess(ProcessViewModel processViewModel)
        {
            // Read-only processes open in View mode and the rest in Edit mode.
            processViewModel.EditMode = processViewModel.IsReadOnly ? Helpers.Settings.EditMode.View : Helpers.Settings.EditMode.Edit;
            Navigation.PushAsync(new ProcessEditPage(processViewModel));
        }

        /// <summary>
        /// Tracks scroll direction for the scroll button and triggers paging when the last item
        /// appears. lastIndex is -1 for an item not in the collection.
        /// </summary>
        private void onProcessAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var processViewModel = e.Item as ProcessViewModel;
            var lastIndex = ViewModel.ProcessCollection.IndexOf(processViewModel);

            // At index 7 the search entry loses focus, so the keyboard closes once the user
            // scrolls that far.
            if (lastIndex == 7)
            {
                EntrySearchText.Unfocus();
            }

            // Outside the three-second window after a load, direction follows the index. Previous
            // 5 and now 6 means down: a down arrow and ScrollTo Finish. Now 4 means up: an up
            // arrow and Start. The button size differs on UWP.
            if ((DateTime.Now - _lastDateTimeOnLoading).TotalSeconds > 3)
            {
                if (lastIndex >= _previousProcessIndex)
                {
                    ButtonProcessScroll.IsVisible = true;
                    ButtonProcessScroll.Image = "down_white.png";
                    ViewModel.ScrollTo = Helpers.Settings.DirectionScroll.Finish;
                }
                else
                {
                    ButtonProcessScroll.IsVisible = true;
                    ButtonProcessScroll.Image = "up_white.png";
                    ViewModel.ScrollTo = Helpers.Settings.DirectionScroll.Start;
                }

                if (Device.RuntimePlatform == Device.UWP)
                {
                    ButtonProcessScroll.HeightRequest = 50;
                    ButtonProcessScroll.WidthRequest = 50;
                }
                else
                {
                    ButtonProcessScroll.HeightRequest = 80;
                    ButtonProcessScroll.WidthRequest = 68;
                }
            }
            // The same index reported twice hides the button, even right after the block above
            // showed it.
            if (lastIndex == _previousProcessIndex)
            {
                ButtonProcessScroll.IsVisible = false;
            }

            _previousProcessIndex = lastIndex;

            // Paging needs the timeline view model and an IList source for checking the last
            // element.
            if (!(BindingContext is TimelineViewModelBase<ProcessViewModel> viewModel))
            {
                return;
            }

            if (!(ProcessListView.ItemsSource is IList itemsList))
            {
                return;
            }

            // Loads more only when the appearing item is the last one, more than three seconds
            // have passed, more data exists, and the view model is not busy.
            if ((DateTime.Now - _lastDateTimeOnLoading).TotalSeconds > 3 && viewModel.HasMoreData && e.Item == itemsList[itemsList.Count - 1])
            {
                if (viewModel.IsBusy)
                {
                    return;
                }

                // For protect reading on appearing, set lock time    
                if (_lastDateTimeOnLoading == DateTime.MinValue)
                {
                    _lastDateTimeOnLoading = DateTime.Now;
                    return;
                }

                _lastDateTimeOnLoading = DateTime.Now;

                BatchBegin();

                viewModel.LoadPreviousElementsCommand.Execute(null);

                BatchCommit();
            }
        }

        /// <summary>
        /// Loads the item's originals under a loading overlay. A null result or an empty list shows
        /// a no-attachments toast; otherwise the documentation page is pushed on the main thread.
        /// </summary>
        private async void openAttachment(ProcessViewModel process)
        {
            if (process == null)
            {
                return;
            }

            var processProperties = ViewModel.ProcessProperties;
            var processKeyValue = process.KeyValue;

            var originalsResult =
                await OriginalRepository.LoadOriginals(processKeyValue, processProperties.SourceCode).ExecuteWithLoading(WmsResources.Loading);

            if (originalsResult == null)
            {
                UserDialogs.Instance.Toast(WmsResources.NoAttachments);

                await Task.Delay(50);

                return;
            }

            // Each attachment is wrapped with the process key value and source code.
            var originals = originalsResult
                .Select(attachment => new AttachmentViewModel(attachment, processKeyValue, processProperties.SourceCode)).ToList();

            if (originals.Any())
            {
                var title = string.Format(WmsResources.AttachmentsTo, process.Title);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PushAsync(new TaskDocumentationPage(originals, title), false);
                });
            }
            else
            {
                UserDialogs.Instance.Toast(WmsResources.NoAttachments);
            }
        }

        private void processListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection lets a tap on the same item raise ItemSelected again, which
            // the iOS handler in OnLoaded relies on.
            ProcessListView.SelectedItem = null;
        }

        private async void onScanEntryCompleted(object sender, EventArgs e)
        {
            // When the entry is completed, the text is cleared only if the view model accepted the
            // scan.
            if (_inputedQrText == null || !(await ViewModel.HandleScanResult(_inputedQrText.Text)))
            {
                return;
            }

            _inputedQrText.Text = string.Empty;
        }

        /// <summary>
        /// Tells scanner input from typing by timing. A deletion is ignored, and so is a single
        /// character more than 100 ms after the previous change. Anything else restarts a
        /// 2.5-second timer, and the scan is handled only after the input goes quiet. Unlike
        /// onScanEntryCompleted, this path leaves the text in place.
        /// </summary>
        private void onScanEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var currentTime = DateTime.Now;
            var diffInMilliseconds = (currentTime - _lastScanTextChanged).TotalMilliseconds;

            _lastScanTextChanged = currentTime;

            var letterAddedCount = e.NewTextValue.Length - (e.OldTextValue?.Length ?? 0);

            if (letterAddedCount < 0)
            {
                // letters removed

                return;
            }

            if (letterAddedCount == 1 && diffInMilliseconds > 100)
            {
                // Single characters are entered from the keyboard
                return;
            }

            // The swap and cancel make a new burst drop the delay of the previous one. For 12
            // scanned characters 10 ms apart, only the delay started by the last character
            // completes.
            var cancellationTokenSource = 
                Interlocked.Exchange(ref _cancellationTokenSource, new CancellationTokenSource());

            cancellationTokenSource.Cancel();

            // The token comes from the new source, which the next burst will cancel. The
            // continuation runs only if the delay finishes uncancelled, and it runs on the UI
            // synchronization context.
            Task.Delay(TimeSpan.FromSeconds(2.5), _cancellationTokenSource.Token).ContinueWith(async task =>
            {
                await ViewModel.HandleScanResult(_inputedQrText.Text);

            }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void onSearchBarTextChanged(object sender, TextChangedEventArgs e)
        {
            // Reacts only when non-empty text becomes empty, for example "abc" becoming "", so
            // clearing the search reloads the list. Typed text is searched only through the search
            // button.
            if (e.NewTextValue != string.Empty || e.OldTextValue == string.Empty)
            {
                return;
            }

            Task.Run(searchBarChange());
        }

        private void EntrySearchText_OnSearchButtonPressed(object sender, EventArgs e)
        {
            Task.Run(searchBarChange());
        }

        /// <summary>
        /// The returned action posts to the main thread, because Task.Run calls it on a pool
        /// thread. It then copies the entry text into SearchText and resets the documents.
        /// </summary>
        private Action searchBarChange()
        {
            return () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ViewModel.SearchText = _entrySearchText?.Text;

                    ViewModel.ResetDocumentsCommand.Execute(null);
                });
            };
        }

        public override void UnsubscribeFromMessages()
        {
            // Drops the two subscriptions that OnDisappearing leaves in place.
            MessagingCenter.Unsubscribe<ProcessViewModel>(this, Messages.ProcessSaved);
            MessagingCenter.Unsubscribe<List<string>>(this, Messages.ProcessPreviousPage);
        }
        
        /// <summary>
        /// Toggles multi-choice mode through a message, as the toolbar button does, and only when
        /// the process properties allow multi-choice. The flag changes on the view model and on
        /// every element. The selection menu button is then added or removed, and a toast names the
        /// new state.
        /// </summary>
        private void onMultiSelectionModeState(ProcessViewModel processesViewModel)
        {
            var processProperties = ViewModel.ProcessProperties;

            if (processProperties?.AccessParams?.HasMultiChoice != true)
            {
                return;
            }

            var showMultiChoiceButton = !ViewModel.ShowMultiChoiceButtons;
            ViewModel.ShowMultiChoiceButtons = showMultiChoiceButton;

            foreach (var item in ViewModel.Elements)
            {
                item.ShowMultiChoiceButton = showMultiChoiceButton;
            }

            setMultiChoiceMenuButton();

            var displayText = showMultiChoiceButton ? WmsResources.Enabled : WmsResources.Disabled;
            UserDialogs.Instance.Toast($"{displayText} {WmsResources.MultiSelectionMode}");
        }

        private void addProcessButtons()
        {
            tryAddRefreshButton();
            tryAddProcessAdditionButton();
            tryAddMultiChoiceButton();
            setMultiChoiceMenuButton();

            // A missing FilterFields makes this comparison false, so the filter button is not
            // added.
            if (ViewModel.ProcessProperties?.FilterFields?.Count > 0)
            {
                tryAddFilterList();
            }
        }

        private void tryAddFilterList()
        {
            var toolbarItemFilter = new ToolbarItem
            {
                Text = WmsResources.Filter,
                Icon = Device.RuntimePlatform == Device.UWP ? "filter_list.png" : "filter_list_white.png"
            };

            // Clicks are ignored while the view model is busy, and the Busy scope marks it busy
            // while the filter page is pushed. The page's callback sets _pendingToReRead, so the
            // list reloads in OnAppearing after filtering.
            toolbarItemFilter.Clicked += (sender, args) =>
            {
                if (ViewModel.IsBusy)
                {
                    return;
                }

                using (new Busy(ViewModel))
                {
                    Navigation.SmartPush(new FilterPage(new FilterViewModel(ViewModel.ProcessProperties.FilterFields, ViewModel.AdditionalFilter, new Process { Type = ViewModel.Type }), () =>// ProcessType - means is list of Process, in other case in some questions Item maybe use
                         {
                             _pendingToReRead = true;
                         }, processesViewModel: ViewModel));
                }
            };

            ToolbarItems.Add(toolbarItemFilter);
        }
        private void tryAddRefreshButton()
        {
            // The refresh toolbar button is added on UWP only.
            if (Device.RuntimePlatform != Device.UWP)
            {
                return;
            }

            var refreshToolbarItem = new ToolbarItem
            {
                Text = WmsResources.Refresh,
                Icon = "refresh_white.png"
            };

            refreshToolbarItem.Clicked += (sender, args) =>
            {
                ViewModel.ResetDocumentsCommand.Execute(null);
            };

            ToolbarItems.Add(refreshToolbarItem);
        }
        private void tryAddProcessAdditionButton()
        {
            // Present only when the access parameters allow adding documents.
            if (ViewModel.ProcessProperties?.AccessParams?.CanAdd != true)
            {
                return;
            }

            var processToolbarItem = new ToolbarItem
            {
                Text = WmsResources.AddDocument,
                Icon = "plus.png"
            };

            processToolbarItem.Clicked += (sender, args) =>
            {
                if (ViewModel.IsBusy)
                {
                    return;
                }

                using (new Busy(ViewModel))
                {
                    var processType = ViewModel.Type;
                    var processViewModelNew = new ProcessViewModel(new Process
                    {
                        Description = WmsResources.NewDocument,
                        Type = processType
                    }, ViewModel.ProcessProperties)
                    {
                        EditMode = Helpers.Settings.EditMode.Add,
                        ProcessItemProperties = ViewModel.ProcessItemProperties
                    };

                    // The new process is added to Elements, in Add mode, before its edit page is
                    // pushed.
                    ViewModel.Elements.Add(processViewModelNew);

                    Navigation.PushAsync(new ProcessEditPage(processViewModelNew));
                }
            };

            ToolbarItems.Add(processToolbarItem);
        }
        private void tryAddMultiChoiceButton()
        {
            // Present only when multi-choice is allowed; clicking it flips the same state as the
            // MultiSelectionModeState message.
            if (ViewModel.ProcessProperties?.AccessParams?.HasMultiChoice != true)
            {
                return;
            }

            var multiChoice = new ToolbarItem
            {
                Text = WmsResources.MultiChoice,
                Icon = "multi_choice.png"
            };

            multiChoice.Clicked += (sender, args) =>
            {
                var showMultiChoiceButton = !ViewModel.ShowMultiChoiceButtons;
                ViewModel.ShowMultiChoiceButtons = showMultiChoiceButton;

                foreach (var item in ViewModel.Elements)
                {
                    item.ShowMultiChoiceButton = showMultiChoiceButton;
                }
                
                setMultiChoiceMenuButton();

                var displayText = showMultiChoiceButton ? WmsResources.Enabled : WmsResources.Disabled;
                UserDialogs.Instance.Toast($"{displayText} {WmsResources.MultiSelectionMode}");
            };

            ToolbarItems.Add(multiChoice);
        }
        private void setMultiChoiceMenuButton()
        {
            // The selection menu button exists only while multi-choice mode is on and there are
            // multi-choice actions; in any other state it is removed by matching its text.
            if (ViewModel.ShowMultiChoiceButtons && ViewModel.MultipleChoiceMenuActions.Any())
            {
                var multiChoiceMenuButton = new ToolbarItem
                {
                    Text = WmsResources.SelectionMenu,
                    Icon = "more.png"
                };

                multiChoiceMenuButton.Clicked += (sender, args) =>
                {
                    // Navigation stays locked until multiChoiceMenuButtonClicked unlocks it, which
                    // happens on each of its exit paths.
                    Navigation.LockNavigation();
                    multiChoiceMenuButtonClicked();
                };

                ToolbarItems.Add(multiChoiceMenuButton);
            }
            else
            {
                var itemToRemove = ToolbarItems.FirstOrDefault(n => n.Text.CompareEx(WmsResources.SelectionMenu));
               
                if (itemToRemove != null)
                {
                    ToolbarItems.Remove(itemToRemove);
                }
            }
        }

        /// <summary>
        /// Maps the chosen action name to a method code and runs it over the checked elements, or
        /// over all elements after confirmation. Cancel and refusal paths unlock navigation after
        /// 150 ms; a missing code and completion unlock after 500 ms.
        /// </summary>
        private async void multiChoiceMenuButtonClicked()
        {
            var result = await DisplayActionSheet(WmsResources.ChooseAction, WmsResources.Cancel, null,
                            ViewModel.MultipleChoiceMenuActions.Keys.ToArray());

            if (result.CompareEx(WmsResources.Cancel) || string.IsNullOrWhiteSpace(result))
            {
                Navigation.UnLockNavigation(150);
                return;
            }

            // An unknown name leaves code null, which the next check treats as nothing to run.
            ViewModel.MultipleChoiceMenuActions.TryGetValue(result, out var code);

            if(string.IsNullOrWhiteSpace(code))
            {
                Navigation.UnLockNavigation(500);
                return;
            }

            var checkedItems = ViewModel.Elements.Where(i => i.IsChecked);
            var processArray = checkedItems.Select(checkedItemViewModel => new Process
            {
                Id = checkedItemViewModel.Id,
                Type = checkedItemViewModel.Type,
                Content = checkedItemViewModel.Content,
                AutoCompleteContent = checkedItemViewModel.AutoCompleteContent
            }).ToList();

            // The method must match the code and be marked for multi-choice use.
            var method = ViewModel.ProcessProperties?.Methods?.FirstOrDefault(m => m.Code.CompareEx(code) && m.AvailableInMultiChoice);
            if(method == null)
            {
                Navigation.UnLockNavigation(150);
                return;
            }

            // With nothing checked, the user is asked whether the method should run on every
            // loaded element.
            if(processArray.Count == 0)
            {
                var response = await DisplayAlert(WmsResources.RunMethodForAllDocuments, null, WmsResources.Yes, WmsResources.No);

                if(!response)
                {
                    Navigation.UnLockNavigation(150);
                    return;
                }

                var allProcesses = ViewModel.Elements;

                processArray = allProcesses.Select(checkedItemViewModel => new Process
                {
                    Id = checkedItemViewModel.Id,
                    Type = checkedItemViewModel.Type,
                    Content = checkedItemViewModel.Content,
                    AutoCompleteContent = checkedItemViewModel.AutoCompleteContent
                }).ToList();
            }

            if (method.BlockScreen)
            {
                var methodResult = await Extensions.ExecuteWithLoading(DocumentRepository.CallMultipleProcessMethod(processArray, code, Helpers.Settings.PrintAddress),
                    Common.Core.Properties.Resources.Execution);

                handleMethodResult(methodResult);
            }
            else
            {
                var methodResult = await DocumentRepository.CallMultipleProcessMethod(processArray, code, Helpers.Settings.PrintAddress);
                
                handleMethodResult(methodResult);
            }
           
            Navigation.UnLockNavigation(500);
        }
    }
}
