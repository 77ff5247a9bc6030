/*
 * Builds the side menu of process entries, grouped by MenuGroup, and ends it with an account group
 * holding settings, logout and version rows. Each tap becomes a MessagingCenter message that other
 * code handles to open screens. initializeMenuButtons runs from the constructor and loads process
 * types once into App.AvailableTypes. It sorts them by SortOrder and builds one collapsible group
 * per MenuGroup: processes without a group get one row each, while grouped processes that share a
 * SortOrder merge into one row that opens tabs. DateTimeTap is set by process taps and read by the
 * ItemSelected handler to drop taps that follow within 500 ms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using Common.Core.Controls;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Common.Core.Model;
using Common.Core.ViewModel;
using Common.Core.Repository;
using Common.Core.Tools;
using FFImageLoading.Forms;
using Belralio.Tools;
using MR.Gestures;
using Wms.Helpers;
using Wms.Model;
using Wms.Resources;
using Wms.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DateTime = System.DateTime;
using Settings = Wms.Helpers.Settings;
namespace Wms.View
{
    public partial class MenuPage : MenuPageXaml
    {
        /// <summary>
        /// Time of the last handled process tap. It starts at construction time, so selections in
        /// the first 500 ms after the page is created are dropped as well.
        /// </summary>
        public DateTime DateTimeTap { get; set; } = DateTime.Now;
        /// <summary>
        /// Groups bound to Menu.ItemsSource: process groups in order of their lowest SortOrder,
        /// then the account group last.
        /// </summary>
        private readonly ObservableCollectionFast<HideableNamedGroup<WmsMenuItem>> _menuItems = 
            new ObservableCollectionFast<HideableNamedGroup<WmsMenuItem>>();

        /// <summary>
        /// Row model. The ItemSelected handler invokes TappedCommand, so a row whose command is
        /// null does nothing when tapped.
        /// </summary>
        private class WmsMenuItem
        {
            public string Text { get; set; }
            public string IconUrl { get; set; }
            public string Type { get; set; }
            public EventHandler TappedCommand { get; set; }
        }

        /// <summary>
        /// initializeMenuButtons is async void, so the constructor can return before the menu is
        /// filled, and exceptions from it are not seen here.
        /// </summary>
        public MenuPage()
        {
            InitializeComponent();

            initializeMenuButtons();
        }

        /// <summary>
        /// Sends the same OpenSettings message as the Settings row in the account group.
        /// </summary>
        protected void OpenSettings(object sender, EventArgs e)
        {
            MessagingCenter.Send(ApplicationBase.Current, Wms.Tools.Messages.OpenSettings);
        }

        protected void Exit(object sender, EventArgs e)
        {
            LogoutUser();
        }

        /// <summary>
        /// After UpdateContacts returns, ViewModel.Icon is replaced by the photo name of the
        /// current user's contact; a null result or an empty list sets it to null.
        /// </summary>
        protected override async void OnLoaded()
        {
            base.OnLoaded();

            var contacts = await ContactsRepository.UpdateContacts(new List<Contact> {new Contact(Common.Core.Helpers.Settings.UserLogin)}, true, false);
            var icon = contacts?.FirstOrDefault()?.PhotoName;
            ViewModel.Icon = icon;
        }

        private async void initializeMenuButtons()
        {
            // Process types are fetched only while App.AvailableTypes is null, so a later call
            // reuses the cached list. A null Types result falls back to an empty list on the next
            // line, leaving only the account group.
            if (App.AvailableTypes == null)
            {
                App.AvailableTypes = (await DocumentRepository.GetProcessTypes()).Types;
            }

            var availableTypes = App.AvailableTypes ?? new List<ProcessType>();

            // List.Sort works in place, so the cached App.AvailableTypes is reordered too. GroupBy
            // keeps first-appearance order, which orders the groups by their lowest SortOrder.
            availableTypes.Sort((a, b) => a.ProcessProperties.SortOrder.CompareTo(b.ProcessProperties.SortOrder));

            var groups = availableTypes.GroupBy(type => type.MenuGroup).ToList();
            
            // Counts process groups only; with a single group it is never collapsed at startup.
            int availableGroups = groups.Count;
            foreach (var group in groups)
            {
                // GroupBy treats null, empty and whitespace keys as different groups, so each of
                // these becomes its own group, titled Processes.
                var menuGroupTitle = string.IsNullOrWhiteSpace(group.Key) ? WmsResources.Processes : group.Key;
                var visualGroup = new HideableNamedGroup<WmsMenuItem>(new List<WmsMenuItem>())
                {
                    Name = menuGroupTitle,
                };
                
                // Keeps Settings.MaximazedMenu holding the titles of expanded groups. Because it
                // is keyed by display title, groups that share a title also share one entry.
                visualGroup.MinimizationChanged +=
                    delegate(object sender, HideableNamedGroup<WmsMenuItem>.MinimizationChangedEventArgs args)
                    {
                        if (args.IsMinimized)
                        {
                            Helpers.Settings.MaximazedMenu.Remove(visualGroup.Name);
                        }
                        else
                        {
                            Helpers.Settings.MaximazedMenu.Add(visualGroup.Name);
                        }

                        // Assigns the mutated collection back through the property setter, so the
                        // setter runs after every change.
                        Helpers.Settings.MaximazedMenu = Helpers.Settings.MaximazedMenu;
                    };
                // Maps SortOrder to the named-group processes that share it; each key later
                // becomes one menu row.
                var typesByOrder = new Dictionary<int, List<ProcessType>>();

                string processIconUrlContent = string.Empty;
                foreach (var availableType in group.OrderBy(process => process.ProcessProperties.SortOrder))
                {
                    if (!string.IsNullOrWhiteSpace(availableType.MenuImage))
                    {
                        processIconUrlContent = availableType.MenuImage.GetContentFileUrl();
                    }
                    else
                    {
                        processIconUrlContent = "menusample".GetContentFileUrl();
                    }

                    // The group key is MenuGroup, so every type in a group takes the same branch.
                    // Blank-key groups get one row per process, and named groups are collected by
                    // SortOrder below.
                    if (string.IsNullOrWhiteSpace(availableType.MenuGroup))
                    {
                        var item = new WmsMenuItem()
                        {
                            Text = availableType.Name,
                            IconUrl = processIconUrlContent,
                            Type = availableType.Id,
                            TappedCommand = delegate(object sender, EventArgs args)
                            {
                                // Records the opened process in settings, then hands a view model
                                // built from the type's properties to the ProcessesOpen
                                // subscriber.
                                Helpers.Settings.LastProcessName = availableType.Name;
                                Helpers.Settings.LastProcessType = availableType.Id;

                                var processesViewModel = new ProcessesViewModel(availableType.Name, availableType.Id)
                                {
                                    ProcessProperties = availableType.ProcessProperties,
                                    ShowMultiChoiceButtons =
                                        availableType.ProcessProperties.AccessParams.DefaultMultiChoiceEnableState,
                                    ProcessItemProperties = availableType.ProcessItemProperties,
                                    OpenType = availableType.OpenType,
                                    CellarRuleList = availableType.CellarRuleList
                                };
                                MessagingCenter.Send(Common.Core.ApplicationBase.Current, Wms.Tools.Messages.ProcessesOpen, processesViewModel);
                                DateTimeTap = DateTime.Now;
                            }
                        };
                        visualGroup.Add(item);
                    }
                    else
                    {
                        // Appends to the existing bucket; the write-back on the next line stores
                        // the same list reference.
                        if (typesByOrder.TryGetValue(availableType.ProcessProperties.SortOrder, out var list))
                        {
                            list.Add(availableType);
                            typesByOrder[availableType.ProcessProperties.SortOrder] = list;
                        }
                        else
                        {
                            typesByOrder.Add(availableType.ProcessProperties.SortOrder,
                                new List<ProcessType> {availableType});
                        }
                    }
                }

                foreach (var processes in typesByOrder)
                {
                    var availableType = processes.Value.FirstOrDefault();
                    if (availableType != null)
                    {
                        // Captured by the tap closure to choose between opening one process and
                        // opening tabs.
                        bool oneProcess = processes.Value.Count == 1;
                        string groupName;
                        if (oneProcess)
                        {
                            groupName = availableType.Name;
                        }
                        else
                        {
                            // Joins the names with newlines. For example, "Pick" and "Pack" give
                            // "Pick\nPack\n", and the next line trims the trailing newline to
                            // "Pick\nPack". A bucket here always has at least two entries, so the
                            // string is never empty.
                            groupName = processes.Value.Aggregate(string.Empty, (current, gr) => current + gr.Name + "\n");
                            groupName = groupName.Remove(groupName.Length - 1);
                        }

                        // The icon and Type come from the first process of the bucket.
                        var item = new WmsMenuItem()
                        {
                            Text = groupName,
                            IconUrl = string.IsNullOrWhiteSpace(availableType.MenuImage) ? "menusample".GetContentFileUrl() : availableType.MenuImage.GetContentFileUrl(),
                            Type = availableType.Id,
                            TappedCommand = delegate(object sender, EventArgs args)
                            {
                                if (oneProcess)
                                {
                                    Helpers.Settings.LastProcessName = availableType.Name;
                                    Helpers.Settings.LastProcessType = availableType.Id;

                                    var processesViewModel =
                                        new ProcessesViewModel(availableType.Name, availableType.Id)
                                        {
                                            ProcessProperties = availableType.ProcessProperties,
                                            ShowMultiChoiceButtons =
                                                availableType.ProcessProperties.AccessParams.DefaultMultiChoiceEnableState,
                                            ProcessItemProperties = availableType.ProcessItemProperties,
                                            OpenType = availableType.OpenType,
                                            CellarRuleList = availableType.CellarRuleList
                                        };

                                    MessagingCenter.Send(Common.Core.ApplicationBase.Current, Wms.Tools.Messages.ProcessesOpen, processesViewModel);
                                }
                                else
                                {
                                    // For a merged row, LastProcessType holds the shared SortOrder
                                    // as text rather than a process Id, and LastProcessName holds
                                    // the group title.
                                    Helpers.Settings.LastProcessType = processes.Value.FirstOrDefault()?.ProcessProperties.SortOrder.ToString();
                                    
                                    Helpers.Settings.LastProcessName = menuGroupTitle;

                                    var availableTabProcessesViewsModel = new List<ProcessesViewModel>();

                                    foreach (var process in processes.Value)
                                    {
                                        var processesViewModel =
                                            new ProcessesViewModel(process.Name, process.Id)
                                            {
                                                ProcessProperties = process.ProcessProperties,
                                                ShowMultiChoiceButtons =
                                                    process.ProcessProperties.AccessParams
                                                        .DefaultMultiChoiceEnableState,
                                                ProcessItemProperties = process.ProcessItemProperties,
                                                OpenType = process.OpenType,
                                                CellarRuleList = process.CellarRuleList
                                            };

                                        availableTabProcessesViewsModel.Add(processesViewModel);
                                    }
                                    
                                    // Sends a one-entry dictionary keyed by the group title. It
                                    // holds one view model per process, in bucket order, which
                                    // follows SortOrder.
                                    MessagingCenter.Send(Common.Core.ApplicationBase.Current, Wms.Tools.Messages.ProcessesTabsOpen,
                                        new Dictionary<string, List<ProcessesViewModel>> {{ menuGroupTitle, availableTabProcessesViewsModel}});
                                }

                                DateTimeTap = DateTime.Now;
                            }
                        };
                        visualGroup.Add(item);
                    }
                }

                _menuItems.Add(visualGroup);

                // Collapses the group at startup when there is more than one process group and its
                // title is not among the stored expanded ones.
                if (availableGroups > 1 && !Helpers.Settings.MaximazedMenu.Contains(visualGroup.Name))
                {
                    visualGroup.ChangeMinimized();
                }
            }
            
            // The version row reads, for example, "<Version>: 1.4.27" when VersionName is "1.4"
            // and AssemblyCode is 27.
            var versionManager = DependencyService.Get<IVersionProvider>();
            var groupAccount = new HideableNamedGroup<WmsMenuItem>(new List<WmsMenuItem>())
            {
                Name = WmsResources.Account
            };
            var settingsMenuItem = new WmsMenuItem()
            {
                Text = WmsResources.Settings,
                TappedCommand = (sender, args) => MessagingCenter.Send(Common.Core.ApplicationBase.Current, Wms.Tools.Messages.OpenSettings)
            };
            var exitMenuItem = new WmsMenuItem()
            {
                Text = WmsResources.AccountExit,
                TappedCommand = (sender, args) => LogoutUser()
            };
            // The version row has a null command, so tapping it only clears the selection.
            var versionMenuItem = new WmsMenuItem()
            {
                Text = $"{WmsResources.Version}: {versionManager.VersionName}.{versionManager.AssemblyCode}",
                TappedCommand = null
            };

            groupAccount.Add(settingsMenuItem);
            groupAccount.Add(exitMenuItem);
            groupAccount.Add(versionMenuItem);
            _menuItems.Add(groupAccount);

            // Set once, after every group has been built.
            Menu.ItemsSource = _menuItems;
         
            // Attached inside initializeMenuButtons, so each call adds another handler.
            Menu.ItemSelected += (sender, args) =>
            {
                // Clearing the selection can raise ItemSelected again. SelectedItem is then null,
                // so the cast below finds nothing to invoke.
                var dt = DateTime.Now;
                // Clearing the selection lets the same row be tapped again, because ItemSelected
                // fires only when the selection changes; an ignored tap clears it too.
                Menu.SelectedItem = null;

                // Drops a selection less than 500 ms after the last handled process tap. For
                // example, a tap handled at 10.000 s sets DateTimeTap, and a tap at 10.300 s gives
                // 300 < 500 and is ignored. The Settings and exit rows do not update DateTimeTap.
                if ((dt - DateTimeTap).TotalMilliseconds < 500)
                {
                    return;
                }

                (args.SelectedItem as WmsMenuItem)?.TappedCommand?.Invoke(sender, args);
            };
        }

        private void openFeedPage(object sender, EventArgs e)
        {
            openPage(Wms.Tools.Messages.OpenBelralioFeedPage);
        }

        private void openChatPage(object sender, EventArgs args)
        {
            openPage(Wms.Tools.Messages.OpenBelralioChatsPage);
        }

        private void openProfileMenuPage(object sender, EventArgs args)
        {
            openPage(Wms.Tools.Messages.OpenBelralioProfilePage);
        }

        private void openPage(string message)
        {
            // Sends with this page as the sender, unlike the other messages in this class, which
            // use ApplicationBase.Current. Subscribers must register for MenuPage as the sender
            // type to receive it.
            MessagingCenter.Send(this, message);
        }
    }
}
