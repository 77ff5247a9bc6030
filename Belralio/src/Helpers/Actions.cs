/*
 * Adds app-specific action names to the Common.Core action set. Each is a static string whose
 * value equals its field name.
 */
namespace Belralio.Helpers
{
    public class Actions: Common.Core.Helpers.Actions
    {
        public static string InChannelHubIncome = "InChannelHubIncome";
        public static string HubIncome = "HubIncome";
        public static string Reference = "Reference";
        public static string InCommentsReference = "InCommentsReference";
        public static string MessageIncome = "MessageIncome";
    }
}
