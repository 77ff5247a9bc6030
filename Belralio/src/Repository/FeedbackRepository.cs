/*
 * Fetches the appeal types and sends one user appeal with device details through
 * WebServiceHelper.Execute.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Core.Model;
using Common.Core;
using Belralio.Model;

namespace Belralio.Repository
{
    public static class FeedbackRepository
    {
        public static Task<List<Appeal>> RetreiveAppeals()
        {
            // The response is bound straight to List<Appeal>, not to a RequestResult wrapper, and
            // the payload is an empty object.
            return WebServiceHelper.Execute<List<Appeal>>(
                "EVENTS.RETREIVEAPPEALS",
                new object());
        }

        public static Task<RequestResult> Send(int messageType, string messageText,
            string platformName, string platformVersion, string deviceModel)
        {
            // APPID is read from ApplicationBase.Current at call time, so that instance must exist
            // before sending.
            return WebServiceHelper.Execute<RequestResult>(
                "EVENTS.SENDAPPEAL",
                new {
                    APPID = ApplicationBase.Current.AppId,
                    APPEALTYPE = messageType,
                    MESSAGE = messageText,
                    PLATFORM = platformName,
                    PLATFORMVERSION = platformVersion,
                    DEVICEMODEL = deviceModel
                });
        }
    }
}
