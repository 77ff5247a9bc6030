/*
 * Describes a hub as a bag of readable and writable properties covering identity, text, icon and
 * colour, channel, two timestamps and several flags, with no behaviour of its own.
 */
using System;

namespace Belralio.Model {

        public interface IHub {

        string Id {
            get;
            set;
        }

        string SourceHubId {
            get;
            set;
        }

        string Context {
            get;
            set;
        }

        string Description {
            get;
            set;
        }

        string Icon {
            get;
            set;
        }

        string AvatarColor {
            get;
            set;
        }

        string ChannelName {
            get;
            set;
        }

        string ChannelCode {
            get;
            set;
        }

        DateTime TimeStamp {
            get;
            set;
        }
		
		/// <summary>
		/// A second time, kept apart from TimeStamp.
		/// </summary>
		DateTime FavoriteTimeStamp {
			get;
			set;
		}

		bool IsFavorite {
            get;
            set;
        }

        bool HasComments {
            get;
            set;
        }

        bool IsRehubed {
            get;
            set;
        }

        bool ShowQuote {
            get;
            set;
        }
			
		/// <summary>
		/// Typed as the concrete Hub class, not IHub, alongside the SourceHubId string.
		/// </summary>
		Hub SourceHub {
			get;
			set;
		}
			
		string HubType {
			get;
			set;
		}

        }

}
