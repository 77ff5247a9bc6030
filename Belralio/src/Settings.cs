/*
 * Keeps Belralio's app state on top of the shared settings: the server properties and the
 * first-launch flag are persisted, and the current channel is held only in memory.
 */
using Common.Core.Helpers;
using Belralio.Model;
using Plugin.Settings.Abstractions;

namespace Belralio
{
	public class Settings : Common.Core.Helpers.Settings
	{
		const string _propertiesKey = "PROPERTIESKEY";

		const string _isFirstLaunchKey = "isFirstLaunchKey";

		public static Properties Properties
        {
			get
			{
				// Stored as a serialized string, so each read deserializes the saved text again.
				var str = AppSettings.GetValueOrDefault(_propertiesKey, string.Empty);
				return SerializationHelper.Deserialize<Properties>(str);
			}
			set
			{
				var str = SerializationHelper.Serialize(value);
				AppSettings.AddOrUpdateValue(_propertiesKey, str);
			}
		}

		public static bool IsFirstLaunch
		{
			// Reads as true until something writes the flag; StartRegistrationFlow sets it to
			// false.
			get => AppSettings.GetValueOrDefault(_isFirstLaunchKey, true);
		    set => AppSettings.AddOrUpdateValue(_isFirstLaunchKey, value);
		}

        /// <summary>
        /// False when no properties have been stored yet.
        /// </summary>
        public static bool TrackPages => Properties != null && Properties.TrackPages;

		/// <summary>
		/// A plain static property, not written to AppSettings, so it is lost when the process ends
		/// and is set again after each sign-in.
		/// </summary>
		public static UserChannel CurrentChannel { set; get; }
		public static string CurrentChannelCode => CurrentChannel?.Code;
	}
}
