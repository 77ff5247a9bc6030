// Stand-in: the FrazzApps analytics connector (page tracking; the stand-in tracks nothing).
namespace FrazzApps.Xamarin.AnalyticsConnector
{
    public class GoogleAnalytics
    {
        public GoogleAnalytics(string trackingId, string appName, string appVersion, string appId, string userId)
        {
        }
    }
}
