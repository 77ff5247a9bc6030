/*
 * Uploads a file by local path and sets the current channel's avatar by file name, each through
 * WebServiceHelper.
 */
using System.Threading.Tasks;
using Common.Core;
using Belralio.Model;

namespace Belralio.Repository
{
   public static class ProfileRepository
    {
        public static async Task<string> SendFile(string filePath)
        {
            return await WebServiceHelper.SendFile(filePath);
        }

        public static Task<SetAvatarRequestResult> SetAvatar(string fileName)
        {
            // The channel comes from Settings.CurrentChannel, which must be set; only its Code is
            // null-conditional.
            return WebServiceHelper.Execute<SetAvatarRequestResult>(
                "EVENTS.CHANNEL.SETAVATAR",
                new { FILENAME = fileName, CHANNEL = Settings.CurrentChannel.Code?.ToUpper() }
                );
        }
    }
}
