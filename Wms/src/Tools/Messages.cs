/*
 * Adds application-specific message keys to the shared base Messages class, so callers see both
 * sets through one type. Each key is a string equal to its own field name.
 */
namespace Wms.Tools
{
    /// <summary>
    /// Inheriting exposes the base class's static keys through this type as well, so code can refer
    /// to both through Wms.Tools.Messages.
    /// </summary>
    public class Messages : Common.Core.Tools.Messages
    {
        /// <summary>
        /// Values come from nameof, so renaming a field also changes its string; anything that
        /// matches on the text must be renamed with it.
        /// </summary>
        public static readonly string EditItem = nameof(EditItem);

        /// <summary>
        /// Being static readonly rather than const, the strings are read at run time instead of
        /// being copied into calling code when it is compiled.
        /// </summary>
        public static readonly string EditProcess = nameof(EditProcess);

        public static readonly string OpenSettings = nameof(OpenSettings);

        public static readonly string ProcessesOpen = nameof(ProcessesOpen);

        public static readonly string ProcessesTabsOpen = nameof(ProcessesTabsOpen);
        
        public static readonly string OpenProcess = nameof(OpenProcess);
        
        public static readonly string OpenItem = nameof(OpenItem);
        
        public static readonly string MoreProcessOptions = nameof(MoreProcessOptions);

        public static readonly string MoreItemOptions = nameof(MoreItemOptions);
        
        public static readonly string ProcessSaved = nameof(ProcessSaved);
        
        public static readonly string ProcessAdded = nameof(ProcessAdded);

        /// <summary>
        /// Keys from here on cover rereading the cellar, locating items and processes, and checking
        /// positions; their meaning comes only from the code that uses them.
        /// </summary>
        public static readonly string ReReadCellar = nameof(ReReadCellar);

        public static readonly string LocateItem = nameof(LocateItem);

        public static readonly string LocateProcess = nameof(LocateProcess);

        public static readonly string CheckPosition = nameof(CheckPosition);
 
        public static readonly string LocateChildItem = nameof(LocateChildItem);

        public static readonly string ResetItems = nameof(ResetItems);
        
        public static readonly string ResetProcesses = nameof(ResetProcesses);
        
        /// <summary>
        /// Keys from here on carry state changes such as selection mode, connection changes,
        /// pending sync and operations kept in the local database.
        /// </summary>
        public static readonly string MultiSelectionModeState = nameof(MultiSelectionModeState);
        
        public static readonly string ConnectionChanged = nameof(ConnectionChanged);
        
        public static readonly string NeedSync = nameof(NeedSync);

        public static readonly string OperationsInLocalDb = nameof(OperationsInLocalDb);

        /// <summary>
        /// The three Belralio messages open the profile, chats and feed pages from the side menu.
        /// </summary>
        public static readonly string OpenBelralioProfilePage = nameof(OpenBelralioProfilePage);

        public static readonly string OpenBelralioChatsPage = nameof(OpenBelralioChatsPage);

        public static readonly string OpenBelralioFeedPage = nameof(OpenBelralioFeedPage);

        /// <summary>
        /// The remaining keys cover scroll direction, saved and added records, refresh requests and
        /// page navigation.
        /// </summary>
        public static readonly string ProcessesDirectionScroll = nameof(ProcessesDirectionScroll);

        public static readonly string ItemsDirectionScroll = nameof(ItemsDirectionScroll);

        public static readonly string ItemSaved = nameof(ItemSaved);

        public static readonly string NeedRefreshProcess = nameof(NeedRefreshProcess);

        public static readonly string CheckAllPositions = nameof(CheckAllPositions);

        public static readonly string NewItemsAdded = nameof(NewItemsAdded);

        public static readonly string NewProcessAdded = nameof(NewProcessAdded);

        public static readonly string ItemPreviousPage = nameof(ItemPreviousPage);

        public static readonly string ProcessPreviousPage = nameof(ProcessPreviousPage);

        public static readonly string OpenNextPage = nameof(OpenNextPage);
    }
}
