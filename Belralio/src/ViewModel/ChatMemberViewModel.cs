/*
 * A bindable chat participant built from a ChatChannel. Its tap action is supplied from outside
 * through TapCommand.
 */
using Xamarin.Forms;
using Belralio.Model;
using Belralio.Repository;
using Common.Core.ViewModel;

namespace Belralio.ViewModel
{
    public class ChatMemberViewModel : BaseViewModel
    {
        public string Code { get; set; }
        public string Name { get; set; }

        public string Icon { get; set; }

        /// <summary>
        /// Recomputed from Icon on every read and raises no change notification of its own.
        /// </summary>
        public string IconUrl => Common.Core.Helpers.Extensions.GetContentFileUrl(Icon);
        public bool IsBot { get; set; }

        private Command _tapCommand;
        public Command TapCommand
        {
            get { return _tapCommand; }
            set { SetPropertyChanged(ref _tapCommand, value); }
        }

        public ChatMemberViewModel()
        {
            
        }

        /// <summary>
        /// Copies code, name, icon and bot flag from the chat channel.
        /// </summary>
        public ChatMemberViewModel(ChatChannel channel)
        {
            Code = channel.Code;
            Name = channel.Name;
            Icon = channel.Icon;
            IsBot = channel.IsBot;
        }

    }
}
