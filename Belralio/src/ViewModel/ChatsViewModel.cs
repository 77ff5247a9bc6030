/*
 * A chat list built on TimelineViewModelBase. Each refresh reloads every chat of the acting
 * channel from ChatRepository and replaces the list, and the forward load always returns an empty
 * list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Core.Tools;
using System;
using Belralio.Model;
using Belralio.Repository;
using Common.Core.ViewModel;

namespace Belralio.ViewModel
{
    public class ChatsViewModel : TimelineViewModelBase<ChatViewModel>
    {
        // Chats have no paging forward, so a pull reads the whole list again.
        protected override bool ClearBeforeRefresh => true;

        /// <summary>
        /// Ignored while busy. The Busy scope is disposed even on the early return, and LastRefresh
        /// updates only when a load actually ran.
        /// </summary>
        public override async Task RefreshElements()
        {
            if (IsBusy)
                return;

            var needRefresh = CanRefresh;

            using (new Busy(this))
            {
                if (!needRefresh)
                {
                    return;
                }

                ResetElements(await LoadPrevious(GetFirstKeyValue()));

                LastRefresh = DateTime.Now;
            }
        }

        /// <summary>
        /// The date argument is ignored. A null response or a null Chats list yields an empty list.
        /// </summary>
        protected override async Task<IEnumerable<ChatViewModel>> LoadPrevious(DateTime value)
        {
            var chats = await ChatRepository.GetChats(Settings.CurrentChannelCode);

            return chats?.Chats == null ? new List<ChatViewModel>(): getViewModels(chats.Chats);
        }

        /// <summary>
        /// Always completes with an empty list, so forward loading never adds items.
        /// </summary>
        protected override Task<IEnumerable<ChatViewModel>> LoadNext(DateTime value)
        {
            return Task.Run(() => (IEnumerable<ChatViewModel>)new List<ChatViewModel>());
        }

        /// <summary>
        /// Wraps each chat in order; a null sequence gives an empty list.
        /// </summary>
        private static IEnumerable<ChatViewModel> getViewModels(IEnumerable<Chat> channels)
        {
            var list = new List<ChatViewModel>();
            foreach (var hub in channels?? new List<Chat>())
            {
                list.Add(new ChatViewModel(hub));
            }
            return list;
        }
    }
}
