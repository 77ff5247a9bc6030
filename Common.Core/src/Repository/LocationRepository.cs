using System.Threading.Tasks;
using Common.Core.Model;

namespace Common.Core.Repository
{
    public static class LocationRepository
    {
        /// <summary>
        /// The tracking settings the server keeps for this device.
        /// </summary>
        public static Task<LocationTrackingParameters> GetTrackingParameters(string macAddress) =>
            WebServiceHelper.Execute<LocationTrackingParameters>("LOGIN.GETTRACKINGPARAMETERS", new { MacAddress = macAddress });
    }
}
