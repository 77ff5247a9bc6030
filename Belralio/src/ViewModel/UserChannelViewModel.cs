/*
 * Wraps a user channel for binding: each settable property stores its value through
 * SetPropertyChanged with its own name, and the model constructor copies every field from a
 * UserChannel once, keeping the model in UserChannel. Changes made later to the view model are not
 * written back to that model, and later changes to the model are not picked up.
 */
using System;
using Common.Core.Helpers;
using Common.Core.ViewModel;
using Belralio.Model;

namespace Belralio.ViewModel
{
    public class UserChannelViewModel : BaseViewModel
    {
        #region Observable Properties

        private string _code;
        public string Code
        {
            get
            {
                return _code;
            }
            set
            {
                SetPropertyChanged(ref _code, value, "Code");
            }
        }

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                SetPropertyChanged(ref _name, value, "Name");
            }
        }

        private string _icon;
        public string Icon
        {
            get
            {
                return _icon;
            }
            set
            {
                SetPropertyChanged(ref _icon, value, "Icon");
            }
        }
        /// <summary>
        /// Computed on each read from Icon through GetContentFileUrl; a null or empty Icon gives
        /// null. Setting Icon raises a change only under the name "Icon".
        /// </summary>
        public string IconUrl
        {
            get
            {
                if (!String.IsNullOrEmpty(Icon))
                    return Icon.GetContentFileUrl();
                return null;
            }
        }

        private bool _canPost;
        public bool CanPost
        {
            get
            {
                return _canPost;
            }
            set
            {
                SetPropertyChanged(ref _canPost, value, "CanPost");
            }
        }

        private bool _messaging;
        public bool Messaging
        {
            get
            {
                return _messaging;
            }
            set
            {
                SetPropertyChanged(ref _messaging, value, "Messaging");
            }
        }

        private bool _active;
        public bool Active
        {
            get
            {
                return _active;
            }
            set
            {
                SetPropertyChanged(ref _active, value, "Active");
            }
        }

        private string _workplaceId;
        public string WorkplaceId
        {
            get
            {
                return _workplaceId;
            }
            set
            {
                SetPropertyChanged(ref _workplaceId, value, "WorkplaceId");
            }
        }

        /// <summary>
        /// Set only by the model constructor; null when built from a code alone.
        /// </summary>
        public UserChannel UserChannel { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Only Code is set; the other properties keep their defaults, null for strings and false
        /// for flags.
        /// </summary>
        public UserChannelViewModel(string code)
        {
            Code = code;

        }

        /// <summary>
        /// userChannel must not be null, as every field is read from it straight away.
        /// </summary>
        public UserChannelViewModel(UserChannel userChannel)
        {
            UserChannel = userChannel;

            // Each assignment goes through its setter, so change notifications are raised during
            // construction.
            Code = userChannel.Code;
            Name = userChannel.Name;
            Icon = userChannel.Icon;
            CanPost = userChannel.CanPost;
            Messaging = userChannel.Messaging;
            Active = userChannel.Active;
            WorkplaceId = userChannel.WorkplaceId;

        }

        #endregion
    }
}
