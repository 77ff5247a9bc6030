/*
 * Backs a scrollable list of documents of one type, loading them page by page through the timeline
 * base class and merging server results with documents kept in a local database. The base class
 * asks for pages through LoadNext and LoadPrevious, which both go through loadDocuments and
 * getDocuments; full refreshes go through reLoadDocuments, which replaces ProcessCollection and
 * then passes it to ResetElements. Scanned codes arrive through ScanBarcodeCommand and
 * HandleScanResult, which take an online path that asks the server and locates the match, or an
 * offline path that saves a new local document. ProcessProperties and ProcessItemProperties should
 * be set before loading, because the view models built here take fields, methods or access
 * parameters from them. Results reach the views through MessagingCenter messages rather than
 * through return values.
 */
using Acr.UserDialogs;
using Common.Core;
using Common.Core.Helpers;
using Common.Core.Model;
using Common.Core.Tools;
using Common.Core.Tools.RequestHandling;
using Common.Core.ViewModel;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Wms.Helpers;
using Wms.Model;
using Wms.Repository;
using Wms.Resources;
using Wms.Tools;
using Messages = Wms.Tools.Messages;
using Xamarin.Forms;
using static Common.Core.Tools.Text;
using static Wms.Helpers.Settings;

namespace Wms.ViewModel
{
    public class ProcessesViewModel : TimelineViewModelBase<ProcessViewModel>
    {
        #region Public Properties

        public string TitleText { get; set; }

        /// <summary>
        /// Passed as the process type code in every retrieve request and stamped on documents
        /// created offline.
        /// </summary>
        public string Type { get; set; } // IdType

        /// <summary>
        /// The list that the scan and reload paths edit directly; the base class Elements is
        /// refreshed from it by ResetElements.
        /// </summary>
        public ObservableCollectionFast<ProcessViewModel> ProcessCollection
        {
            get => _processCollection;
            set => SetPropertyChanged(ref _processCollection, value);
        }

        /// <summary>
        /// Read and cleared by the reset paths, which send NewProcessAdded once when it is true.
        /// </summary>
        public bool ProcessesHasChanges { get; set; }

        /// <summary>
        /// Chosen by comparing the application id: one color for "MP", another for "WMS", and a
        /// third for any other id.
        /// </summary>
        public Color BackgroundColorButton
        {
            get {
                if (CompareEx(ApplicationBase.Current.AppId, "MP"))
                {
                    return Color.FromHex("#353943");
                }
                else
                {
                    if (CompareEx(ApplicationBase.Current.AppId, "WMS"))
                    {
                        return Color.FromHex("#7b1fa2");
                    }
                    else
                    {
                        return Color.FromHex("#326DA8");
                    }
                }
            }
        }

        public string SearchText { get => _searchText; set => SetPropertyChanged(ref _searchText, value); }

        public ProcessProperties ProcessProperties { get => _processProperties; set => SetPropertyChanged(ref _processProperties, value); }

        public Dictionary<string, ProcessItemProperties> ProcessItemProperties { get => _processItemProperties; set => SetPropertyChanged(ref _processItemProperties, value); }

        /// <summary>
        /// Computed on every read from the current ProcessProperties, so it raises no change
        /// notification of its own when the fields change.
        /// </summary>
        public bool SearchBarVisible => ProcessProperties.Fields.Any(f => f.CanSearch);

        public Dictionary<string, FilterParams> AdditionalFilter
        {
            get => _additionalFilter;
            set => SetPropertyChanged(ref _additionalFilter, value);
        }

        public bool CanScanQr => ProcessProperties.CanScanQr;

        public bool InputQr => ProcessProperties.InputQr;

        /// <summary>
        /// CanScanQr takes precedence: it gives the button one star. Otherwise the button is hidden
        /// (zero width) only when InputQr is true, and with both flags false it keeps one star.
        /// </summary>
        public GridLength QrButtonLength
        {
            get
            {
                if (CanScanQr) return new GridLength(1, GridUnitType.Star);
                return InputQr ? new GridLength(0) : new GridLength(1, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Mirrors QrButtonLength: InputQr gives the entry five stars, otherwise it collapses only
        /// when CanScanQr is true. With both flags true the layout is one star to five, so the
        /// button gets one sixth of the row.
        /// </summary>
        public GridLength QrEntryLength
        {
            get
            {
                if (InputQr) return new GridLength(5, GridUnitType.Star);
                return CanScanQr ? new GridLength(0) : new GridLength(5, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Copied onto every view model built by reLoadDocuments and loadDocuments.
        /// </summary>
        public int OpenType { get; set; }

        /// <summary>
        /// Read by ScrollToCommand to choose the last or the first item.
        /// </summary>
        public DirectionScroll ScrollTo { get; set; }

        public List<CellarRule> CellarRuleList { get; set; }
        #endregion

        /// <summary>
        /// Text for the loaded-count label, set by getDocuments; it is empty unless the app id is
        /// "WMS", the server asks for the count, and a refresh is in progress.
        /// </summary>
        public string RowsLoaded { get => _rowsLoaded; set => SetPropertyChanged(ref _rowsLoaded, value); }

        public bool ShowLoadQuantity { get => _showLoadedQuantity; set => SetPropertyChanged(ref _showLoadedQuantity, value); }

        /// <summary>
        /// Both counts come from the last online page; RowsLoaded shows their difference as the
        /// number already loaded.
        /// </summary>
        public int TotalProcessCount { get; set; }

        public int RemainProcessCount { get; set; }

        #region Fields

        private string _searchText;

        private string _rowsLoaded;

        private bool _showLoadedQuantity;

        private ObservableCollectionFast<ProcessViewModel> _processCollection = new ObservableCollectionFast<ProcessViewModel>();
        /// <summary>
        /// Local store of documents created while offline; getDocuments appends its contents to
        /// server results, and the offline scan path writes to it.
        /// </summary>
        private readonly DocumentLocalDatabaseRepository _documentsLocalDatabaseRepository;

        private ProcessProperties _processProperties = new ProcessProperties();
        private Dictionary<string, ProcessItemProperties> _processItemProperties = new Dictionary<string, ProcessItemProperties>();

        private Dictionary<string, FilterParams> _additionalFilter = new Dictionary<string, FilterParams>();

        /// <summary>
        /// Cache filled lazily by MultipleChoiceMenuActions and never cleared, so later changes to
        /// ProcessProperties.Methods do not reach it.
        /// </summary>
        private readonly Dictionary<string, string> _multipleChoiceMenuActions = new Dictionary<string, string>();

        #endregion

        #region Command Props

        private bool _showMultiChoiceButtons;

        private Command _scanBarcodeCommand;

        private Command _scrollToCommand;

        private Command _resetDocumentsCommand;

        /// <summary>
        /// Read nowhere in the shown code.
        /// </summary>
        private bool _firstOpen;

        #endregion

        #region Constructor

        public ProcessesViewModel(string text, string type)
        {
            // The same text goes to TitleText and to the base Title.
            TitleText = Title = text;
            Type = type;
            _documentsLocalDatabaseRepository = DocumentLocalDatabaseRepository.Instance;
        }
        public ProcessesViewModel() { }

        #endregion

        #region Public Methods

        /// <summary>
        /// Maps method name to method code for the multi-choice menu. It is filled on the first
        /// read where Methods is set, ShowMultiChoiceButtons is true and the cache is empty; a read
        /// while the buttons are hidden returns the empty dictionary and does not fill it. Methods
        /// are taken in SortOrder, so when two share a name the one with the lower SortOrder keeps
        /// its code.
        /// </summary>
        public Dictionary<string, string> MultipleChoiceMenuActions
        {
            get
            {
                if (ProcessProperties.Methods != null && ShowMultiChoiceButtons && !_multipleChoiceMenuActions.Any())
                {
                    foreach (var method in ProcessProperties.Methods.Where(m => m.AvailableInMultiChoice).OrderBy(m => m.SortOrder))
                    {
                        if (!_multipleChoiceMenuActions.ContainsKey(method.Name))
                        {
                            _multipleChoiceMenuActions.Add(method.Name, method.Code);
                        }
                    }
                }
                return _multipleChoiceMenuActions;
            }
        }

        public bool ShowMultiChoiceButtons
        {
            get => _showMultiChoiceButtons;
            set => SetPropertyChanged(ref _showMultiChoiceButtons, value);
        }

        /// <summary>
        /// Returns false when busy, when the code is null or empty, or when dispatching throws. The
        /// scan itself is queued on the main thread, so true means the work was queued, not that it
        /// succeeded, and the Busy scope ends before the queued scan runs.
        /// </summary>
        internal async Task<bool> HandleScanResult(string qrCode)
        {
            if (IsBusy)
            {
                return false;
            }
            using (new Busy(this))
            {
                if (string.IsNullOrEmpty(qrCode))
                {
                    return false;
                }
                try
                {
                    // On UWP, reachability comes from ApplicationBase; on other platforms it comes
                    // from the connectivity plugin. On both, the online path is also taken
                    // whenever automatic offline mode is off, even without a network.
                    if (Device.RuntimePlatform == "UWP")
                    {
                        if (ApplicationBase.IsNetworkReachable || !Wms.Helpers.Settings.AutomaticallyOfflineMode)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await ScanWhenNetWorkIsReachable(qrCode);
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await ScanWhenNetWorkIsNotReachable(qrCode);
                            });
                        }
                    }
                    else
                    {
                        if (CrossConnectivity.Current.IsConnected || !Wms.Helpers.Settings.AutomaticallyOfflineMode)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                              {
                                  _ = await ScanWhenNetWorkIsReachable(qrCode);
                              });
                            return true;
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                _ = await ScanWhenNetWorkIsNotReachable(qrCode);
                            });
                        }
                    }
                    return true;
                }
                catch (Exception)
                {
                    UserDialogs.Instance.Toast(WmsResources.ScanningCompletedWithError);
                    return false;
                }
            }
        }
        /// <summary>
        /// Asks the server about the code for a placeholder process with Id "0" of this Type,
        /// merges any returned processes into ProcessCollection, and then points the view at
        /// ProcessToLocate if it is in the list.
        /// </summary>
        private async Task<bool> ScanWhenNetWorkIsReachable(string qrCode)
        {
            var scanResult = await DocumentRepository.DocumentScanQr(new Process
            { Id = "0", Type = Type }, qrCode).ExecuteWithLoading();

            // The error text depends on connectivity at the moment the reply is handled: a
            // network-problem message when the platform reports no connection, otherwise a generic
            // scan-failure message.
            var msg = (Device.RuntimePlatform == "UWP" && !ApplicationBase.IsNetworkReachable)
                       || (Device.RuntimePlatform == "Android" && !CrossConnectivity.Current.IsConnected)
                       ? WmsResources.NetworkProblems
                       : WmsResources.ScanningFails;
            var handledResult = RequestHandler.HandleRequestResult(new RequestHandlingParameters
            {
                RequestResult = scanResult,
                DefaultErrorMessage = msg,
                IsAwaitingClosureOnErrorMessage = true
            });
            // An error alone does not stop the method; it returns false only if, as well, the
            // result is null or lacks either the process list or the process to locate.
            if (handledResult.HasError && (scanResult?.ProcessList == null || scanResult.ProcessToLocate == null))
            {
                return false;
            }
            // The server can ask for a full reload before the returned processes are merged.
            if (scanResult.ReRead)
                await reLoadDocuments();

            var processesList = scanResult.ProcessList?.ProcessesList;
            if (processesList == null || !processesList.Any())
                return true;

            // For each returned process, existing rows with a matching Id take its strip color
            // when one is given, and a process whose Id is not yet in the list is added with the
            // shared access parameters.
            foreach (var process in processesList)
            {
                foreach (var pr in ProcessCollection)
                {
                    if (CompareEx(process.Id, pr.Id) && !string.IsNullOrWhiteSpace(process.StripHexColor))
                    {
                        pr.StripHexColor = process.StripHexColor;

                    }
                }
                if (!ProcessCollection.Select(i => i).Any(i => CompareEx(i.Id, process.Id)))
                {
                    var localProcess = new ProcessViewModel(process)
                    {
                        AccessParams = ProcessProperties.AccessParams,
                        IsReadOnly = process.IsReadOnly
                    };
                    ProcessCollection.Add(localProcess);
                }
            }
            ProcessViewModel processViewModel = null;
            if (scanResult.ProcessToLocate != null)
            {
                // Ids are compared after trimming, so " 12" and "12" match; a row with a null Id
                // never matches.
                processViewModel = ProcessCollection.FirstOrDefault(i => i?.Id?.Trim() == scanResult.ProcessToLocate?.Id?.Trim());
                if (processViewModel != null)
                {
                    // Fills only what the located row lacks. Content fields are keyed by alias, or
                    // by code when there is no alias, in upper case: a field with Code "qty" and
                    // no alias is stored under "QTY". Two fields that give the same key make
                    // ToDictionary throw.
                    processViewModel.ContentFields = processViewModel.ContentFields.Any()
                      ? processViewModel.ContentFields
                      : ProcessProperties.Fields.ToDictionary(f => string.IsNullOrEmpty(f.FieldsAlias) ? f.Code.ToUpper() : f.FieldsAlias.ToUpper(), f => f);
                    processViewModel.AccessParams = processViewModel.AccessParams ?? ProcessProperties.AccessParams;
                    processViewModel.Methods = processViewModel.Methods.Any() ? processViewModel.Methods : ProcessProperties.Methods;
                    processViewModel.ProcessItemProperties = processViewModel.ProcessItemProperties ?? ProcessItemProperties;
                    processViewModel.ShowMultiChoiceButton = ShowMultiChoiceButtons;
                }
            }
            if (processViewModel == null) return true;
            // ShowEditScreen wins over OpenPositions, and each sends the row itself as the message
            // sender; only when neither flag is set does this view model send LocateProcess.
            if (scanResult.ShowEditScreen)
            {
                MessagingCenter.Send(processViewModel, Messages.EditProcess);
                return true;
            }
            if (scanResult.OpenPositions)
            {
                MessagingCenter.Send(processViewModel, Messages.OpenProcess);
                return true;
            }
            MessagingCenter.Send(this, Messages.LocateProcess, processViewModel);
            return true;
        }

        /// <summary>
        /// Offline path: builds an HTML description, refuses a code already stored locally for this
        /// Type, otherwise saves a new local document, adds it to the list and reloads.
        /// </summary>
        private async Task<bool> ScanWhenNetWorkIsNotReachable(string qrCode)
        {
            var desStringBuilder = new StringBuilder();
            // Every line ends in "<br>", and the date line is always present, so the string is
            // never shorter than four characters.
            desStringBuilder.AppendFormat("<b>{0}</b> {1}<br>", WmsResources.DateOfAddition, Text.Convert(DateTime.Now, Text.DateTimeView.DateTimeSlashed));
            if (ProcessProperties.CanScanQr)
                desStringBuilder.AppendFormat("<b>{0}:</b> {1}<br>", WmsResources.QrCode, qrCode);
            foreach (var field in ProcessProperties.Fields)
            {
                if (field.VisibleInDescription)
                    desStringBuilder.AppendFormat("<b>{0}</b> {1}<br>", field.DisplayName, field.DefaultValue);
            }
            var prDescription = desStringBuilder.ToString();
            // Drops the final "<br>" (four characters), so "<b>A</b> x<br><b>B</b> y<br>" becomes
            // "<b>A</b> x<br><b>B</b> y".
            var description = prDescription.Substring(0, prDescription.Length - 4);

            var newLocalProcess = new Process
            {
                Type = Type,
                QrCode = qrCode,
                Description = description,
                TimeStamp = DateTime.Now,
                StripHexColor = "#f2e8a7"
            };

            // A duplicate is a stored document with the same Type and QrCode; it is not saved
            // again, and the method returns false after showing a toast.
            if (_documentsLocalDatabaseRepository.Retrieve().Where(document => document.Type == newLocalProcess.Type && document.QrCode == newLocalProcess.QrCode).ToList().Count > 0)
            {
                // If the earlier document is in the list, its row takes the new description, gets
                // any missing shared settings and a highlight color, and the view is asked to
                // locate it.
                var pr = ProcessCollection.FirstOrDefault(process => CompareEx(process.Type, newLocalProcess.Type)
                                                                && CompareEx(process.Process.QrCode, newLocalProcess.QrCode));
                if (pr != null)
                {
                    pr.Description = newLocalProcess.Description;
                    pr.DescriptionInGrid = newLocalProcess.DescriptionInGrid;
                    pr.Type = newLocalProcess.Type;
                    pr.ContentFields = pr.ContentFields.Any()
                      ? pr.ContentFields
                      : ProcessProperties.Fields.ToDictionary(f => string.IsNullOrEmpty(f.FieldsAlias) ? f.Code.ToUpper() : f.FieldsAlias.ToUpper(), f => f);
                    pr.AccessParams = pr.AccessParams ?? ProcessProperties.AccessParams;
                    pr.Methods = pr.Methods.Any() ? pr.Methods : ProcessProperties.Methods;
                    pr.ProcessItemProperties = pr.ProcessItemProperties ?? ProcessItemProperties;
                    pr.ShowMultiChoiceButton = ShowMultiChoiceButtons;
                    pr.BackgroundColor = Color.FromHex("#a4dbc6");
                    MessagingCenter.Send(this, Messages.LocateProcess, pr);
                }
                UserDialogs.Instance.Toast(WmsResources.BarcodeWasScannedEarlier);
                return false;
            }

            // The row is added only when the save succeeds; the reload below runs in either case.
            if (_documentsLocalDatabaseRepository.SaveDocument(newLocalProcess))
            {
                var process = new ProcessViewModel(newLocalProcess)
                {
                    AccessParams = ProcessProperties.AccessParams,
                    CanReserve = ProcessProperties.CanReserve,
                    CanScanQr = ProcessProperties.CanScanQr,
                    IsReadOnly = newLocalProcess.IsReadOnly,
                    StripHexColor = newLocalProcess.IsSync ? "#FFC37A" : "#77D065"
                };
                ProcessCollection.Add(process);
            }

            await reLoadDocuments();
            return true;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Built once on first access. It sends ScanBarcode with a callback, and whoever handles
        /// that message is expected to call it with the scanned text, which is passed to
        /// HandleScanResult.
        /// </summary>
        public Command ScanBarcodeCommand => _scanBarcodeCommand ?? (_scanBarcodeCommand = new Command(() =>
                                                        {
                                                            MessagingCenter.Send(ApplicationBase.Current, "ScanBarcode", new Action<string>(async (string qrCode) =>
                                                            {
                                                                _ = await HandleScanResult(qrCode);
                                                            }));
                                                        })
                                                     );
        public Command ScrollToCommand => _scrollToCommand ?? (_scrollToCommand = new Command(() =>
                                                {
                                                    // Scrolls to the last item when ScrollTo is Finish
                                                    // and to the first item otherwise; it sends null
                                                    // when the list is empty.
                                                    MessagingCenter.Send(this, Messages.ProcessesDirectionScroll, ScrollTo == DirectionScroll.Finish ?
                                                                                                                            ProcessCollection?.LastOrDefault() :
                                                                                                                            ProcessCollection?.FirstOrDefault());
                                                })
                                             );

        /// <summary>
        /// Skipped while a refresh is running. An empty list loads the page before the first key
        /// value; a filled list is reloaded in full.
        /// </summary>
        public Command ResetDocumentsCommand => _resetDocumentsCommand ?? (_resetDocumentsCommand = new Command(async () =>
                                                {
                                                    if (IsRefreshing)
                                                        return;
                                                    using (new Refreshing(this))
                                                    {
                                                        MessagingCenter.Send(this, Messages.ResetProcesses);
                                                        // With no elements, the first key value is the
                                                        // starting point for the initial page.
                                                        if (Elements.Count == 0)
                                                            ResetElements(await LoadPrevious(this.GetFirstKeyValue()));
                                                        else
                                                            await reLoadDocuments();
                                                        if (ProcessesHasChanges)
                                                        {
                                                            ProcessesHasChanges = false;
                                                            MessagingCenter.Send(ApplicationBase.Current, Messages.NewProcessAdded);
                                                        }
                                                    }
                                                })
                                                );
        #endregion

        #region Private Methods

        /// <summary>
        /// The first parameter is not read. On first load the page request starts one second after
        /// the first key value; later calls reload the whole list.
        /// </summary>
        public async Task LoadDocuments(bool first = false)
        {
            // The Busy check makes overlapping calls return at once instead of queuing a second
            // load.
            if (IsBusy) return;
            using (new Busy(this))
            {
                using (new Refreshing(this))
                {
                    if (Elements.Count == 0)
                    {
                        var res = await LoadPrevious(this.GetFirstKeyValue().AddSeconds(1));
                        ResetElements(res);
                        await loadIconsForProcessTypes(res);
                    }
                    else
                    {
                        await reLoadDocuments();
                    }
                }
            }
        }

        /// <summary>
        /// Refetches with the current Type, search text and filters but no date or direction, and
        /// replaces ProcessCollection with the result. A null list empties it, and in that case
        /// ResetElements and icon loading are skipped.
        /// </summary>
        private async Task reLoadDocuments()
        {
            var processRetrieveParams = new ProcessRetrieveParams
            {
                ProcessTypeCode = Type,
                Query = SearchText,
                AdditionalFilter = AdditionalFilter
            };
            var processes = await getDocuments(processRetrieveParams);

            if (processes.ProcessesList == null)
                ProcessCollection.Clear();
            else
            {
                ProcessCollection.Reset(processes.ProcessesList.Select(process =>
                {
                    // Each row gets a fresh content-field dictionary from
                    // ProcessProperties.Fields, so the per-process overrides below change that row
                    // only.
                    var processViewModel = new ProcessViewModel(process)
                    {
                        AccessParams = ProcessProperties.AccessParams,
                        ContentFields = ProcessProperties.Fields.ToDictionary(f => string.IsNullOrEmpty(f.FieldsAlias) ? f.Code.ToUpper() : f.FieldsAlias.ToUpper(), f => f),
                        Methods = ProcessProperties.Methods,
                        ProcessItemProperties = ProcessItemProperties,
                        ShowMultiChoiceButton = ShowMultiChoiceButtons,
                        OpenType = OpenType,
                        CanScanQr = CanScanQr,
                        Type = Type,
                        IsSync = process.IsSync
                    };

                    if (processes.ProcessesProperties == null)
                        return processViewModel;

                    // Per-process fields are looked up by process Id, and each one replaces the
                    // shared field under the same alias-or-code key, or is added when the key is
                    // new.
                    if (processes.ProcessesProperties.TryGetValue(process.Id, out var processContentFields))
                    {
                        foreach (var field in processContentFields)
                        {
                            var fieldName = string.IsNullOrEmpty(field.FieldsAlias) ? field.Code.ToUpper() : field.FieldsAlias.ToUpper();
                            processViewModel.ContentFields[fieldName] = field;
                        }
                    }
                    return processViewModel;
                }).ToList());
                // ResetElements is queued on the main thread, so Elements may still hold the old
                // rows while the icons load.
                Device.BeginInvokeOnMainThread(() => ResetElements(ProcessCollection));
                await loadIconsForProcessTypes(ProcessCollection);
            }
            // Sent after every reload, including the one that emptied the list.
            MessagingCenter.Send(this, Messages.ReReadCellar);
        }

        /// <summary>
        /// Only on iOS and with a non-empty Type are icon paths fetched, once per call, and the
        /// same set is assigned to every view model passed in.
        /// </summary>
        private async Task loadIconsForProcessTypes(IEnumerable<ProcessViewModel> processViewModels)
        {
            if (Device.RuntimePlatform == "iOS" && !string.IsNullOrEmpty(Type) && Type != null)
            {
                var iconPaths = await PositionIconHelper.GetIconPaths(Type);
                foreach (var processViewModel in processViewModels)
                {
                    processViewModel.TabImages = iconPaths;
                }
            }
        }

        /// <summary>
        /// Loads one page around the given date in the given direction (0 from LoadNext, 1 from
        /// LoadPrevious). It returns an empty list when the server gives no list or
        /// ProcessProperties is null.
        /// </summary>
        private async Task<List<ProcessViewModel>> loadDocuments(DateTime value, int direction)
        {
            var processRetrieveParams = new ProcessRetrieveParams
            {
                ProcessTypeCode = Type,
                Query = SearchText,
                SearchDateTime = value,
                Direction = direction,
                AdditionalFilter = AdditionalFilter

            };

            var documentsResult = await getDocuments(processRetrieveParams);

            if (documentsResult.ProcessesList == null || ProcessProperties == null)
            {
                return new List<ProcessViewModel>();
            }

            var processList = documentsResult.ProcessesList.Select(document =>
            {
                // Unlike reLoadDocuments, this passes ProcessProperties to the constructor, which
                // handles fields, methods and access parameters.
                var processViewModel = new ProcessViewModel(document, ProcessProperties)
                {
                    OpenType = OpenType,
                    ProcessItemProperties = ProcessItemProperties,
                    ShowMultiChoiceButton = ShowMultiChoiceButtons
                };

                if (documentsResult.ProcessesProperties == null)
                    return processViewModel;

                if (documentsResult.ProcessesProperties.TryGetValue(document.Id, out var processContentFields))
                {
                    foreach (var field in processContentFields)
                    {
                        var fieldName = string.IsNullOrEmpty(field.FieldsAlias) ? field.Code.ToUpper() : field.FieldsAlias.ToUpper();
                        processViewModel.ContentFields[fieldName] = field;
                    }
                }
                return processViewModel;
            }).ToList();
            // Adds only rows not yet shown. Synced documents count as duplicates by Id and type,
            // unsynced ones by QR code and type, because unsynced local documents are matched by
            // QrCode. The method still returns the unfiltered page.
            ProcessCollection.AddRangeBottom(processList.Where(document =>

                                                              (document.IsSync && !ProcessCollection.Any(process => CompareEx(process.Id, document.Id) && CompareEx(process.Process.Type, document.Process.Type)))
                                                              || (!document.IsSync && !ProcessCollection.Any(process => CompareEx(process.QrCode, document.QrCode) && CompareEx(process.Process.Type, document.Process.Type)))).ToList(), false);

            MessagingCenter.Send(this, Messages.ReReadCellar);

            return processList;
        }

        #endregion
        /// <summary>
        /// Offline, it returns only local documents of the type and leaves HasMoreData and the
        /// counts as they were. Online, the local documents are appended after the server page and
        /// the paging state is updated from the reply.
        /// </summary>
        private async Task<ProcessCollectionRequestResult> getDocuments(ProcessRetrieveParams processRetrieveParams)
        {
            if (!ApplicationBase.IsNetworkReachable)
            {
                return new ProcessCollectionRequestResult
                {
                    ProcessesList = _documentsLocalDatabaseRepository.RetrieveDocuments(processRetrieveParams.ProcessTypeCode)
                };
            }

            // A null reply is replaced with an empty result object before the merge.
            var processes = await DocumentRepository.GetDocumentsList(processRetrieveParams) ?? new ProcessCollectionRequestResult();
            processes.ProcessesList.AddRange(_documentsLocalDatabaseRepository.RetrieveDocuments(processRetrieveParams.ProcessTypeCode));
            HasMoreData = processes.HasMoreData;
            TotalProcessCount = processes.TotalProcessCount;
            RemainProcessCount = processes.RemainProcessCount;
            ShowLoadQuantity = processes.ShowLoadQuantity;
            if (ApplicationBase.Current.AppId == "WMS" && ShowLoadQuantity)
            {
                string processLoadTitle = !String.IsNullOrWhiteSpace(processes.LoadTitle) ? processes.LoadTitle : WmsResources.ProcessLoadTitle;
                // The arguments are the title, the loaded count and the total: with
                // TotalProcessCount 120 and RemainProcessCount 20 they are the title, 100 and 120.
                // The label stays empty unless a refresh is in progress.
                RowsLoaded = IsRefreshing ? String.Format(WmsResources.QuantityOfDownloadedDocuments,
                                                            processLoadTitle,
                                                            this.TotalProcessCount - this.RemainProcessCount,
                                                            this.TotalProcessCount)
                                            : String.Empty;
            }
            else
            {
                RowsLoaded = String.Empty;
            }
            return processes;
        }

        #region Overrides

        /// <summary>
        /// Both overrides share loadDocuments and differ only in the direction code.
        /// </summary>
        protected async override Task<IEnumerable<ProcessViewModel>> LoadNext(DateTime value) => await loadDocuments(value, 0);

        protected async override Task<IEnumerable<ProcessViewModel>> LoadPrevious(DateTime value) => await loadDocuments(value, 1);

        #endregion
        /// <summary>
        /// Removes the row from the base Elements only; ProcessCollection keeps it until the next
        /// reload.
        /// </summary>
        public void Remove(ProcessViewModel process)
        {
            Elements.Remove(process);
        }
        /// <summary>
        /// Same steps as ResetDocumentsCommand: skipped while refreshing, loads the first page or
        /// reloads in full, and sends NewProcessAdded once if there were changes.
        /// </summary>
        async void resetDocuments()
        {
            if (IsRefreshing)
                return;
            using (new Refreshing(this))
            {
                MessagingCenter.Send(this, Messages.ResetProcesses);
                if (Elements.Count == 0)
                    ResetElements(await LoadPrevious(this.GetFirstKeyValue()));
                else
                    await reLoadDocuments();
                if (ProcessesHasChanges)
                {
                    ProcessesHasChanges = false;
                    MessagingCenter.Send(ApplicationBase.Current, Messages.NewProcessAdded);
                }
            }
        }
    }
}
