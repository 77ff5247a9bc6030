/*
 * Loads app properties and reports page views with device and app version details gathered at call
 * time.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Core;
using Belralio.Model;
using Plugin.DeviceInfo;
using Xamarin.Forms;
using Common.Core.Interfaces;

namespace Belralio.Repository
{
 public static class PropertiesRepository
  {
    public static Task<Properties> LoadProperties()
    {
      return WebServiceHelper.Execute<Properties>(
        "EVENTS.PROPERTIES.GET",
        new object()
      );
    }

    public static void TrackPage(string currentChannelCode, string page, Dictionary<string, string> metadata = null)
    {
      // Returns nothing, so callers get no status; it needs ApplicationBase.Current and an
      // IVersionProvider registered with DependencyService, since both are dereferenced directly.
      // metadata defaults to null and is sent as EXTENDEDDATA.
      WebServiceHelper.ExecuteNonQuery("EVENTS.TRACKPAGE",
        new
        {
          APPID = ApplicationBase.Current.AppId,
          CHANNEL = currentChannelCode?.ToUpper(),
          PAGE = page,
          PLATFORM = CrossDeviceInfo.Current.Platform.ToString(),
          PLATFORMVERSION = CrossDeviceInfo.Current.Version,
          DEVICEMODEL = CrossDeviceInfo.Current.Model,
          APPVERSION = DependencyService.Get<IVersionProvider>().VersionName,
          EXTENDEDDATA = metadata
        }
      );
    }
     
  }
}
