/*
 * Rewrites one app link scheme prefix to another throughout the text; null or empty text is
 * returned unchanged.
 */
using Common.Core.Interfaces;

namespace Wms.Helpers
{
    public class LinkReplacer : ILinkReplacer
    {
        public string Exec(string linkedText)
        {
            if (!string.IsNullOrEmpty(linkedText))
            {
                return linkedText.Replace("hubberapp:", "wmsapp:");
            }

            return linkedText;
        }
    }
}
