using System;
using Common.Core.Interfaces;
using MobilePlatform.Helpers;

namespace MobilePlatform.Helpers
{
    /// <summary>
    /// Provides logic to replace a URL from HTML to native.
    /// </summary>
    public class LinkReplacer : ILinkReplacer
    {
        public string Exec(string linkedText)
        {
            // Null or empty input is returned unchanged.
            if (!string.IsNullOrEmpty(linkedText))
            {
                // Links authored for the notification-handling app are redirected to this app's
                // own scheme; every occurrence is replaced, not just a leading one.
                return linkedText.Replace("hubberapp:", "mobilityapp:");
            }

            return linkedText;
        }
    }
}
