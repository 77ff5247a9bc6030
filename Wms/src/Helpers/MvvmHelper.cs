using System;
using System.Threading.Tasks;
using Common.Core;

namespace Wms.Helpers
{
    public enum ResponseType
    {
        Success,
        Error
    }

    /// <summary>
    /// The outcome of a server call made through MvvmHelper: its data, or Error when the call failed.
    /// </summary>
    public class NetResponse<T>
    {
        public ResponseType Type { get; set; }

        public T Data { get; set; }
    }

    public static class MvvmHelper
    {
        /// <summary>
        /// Runs the call; an exception or an empty answer gives Error instead of throwing.
        /// </summary>
        public static async Task<NetResponse<T>> ExecuteNetTryCatch<T>(Func<Task<T>> call)
        {
            try
            {
                var data = await call();
                return new NetResponse<T> { Type = data == null ? ResponseType.Error : ResponseType.Success, Data = data };
            }
            catch (Exception e)
            {
                ApplicationBase.TrackException(e);
                return new NetResponse<T> { Type = ResponseType.Error };
            }
        }
    }
}
