/*
 * Short date converter that takes its just-now text from app resources.
 */
using Common.Core.Converters;
using Belralio.Resources;

namespace Belralio.Converters
{
    internal class ChatDateToStringConverter : DateToStringShort
    {
        protected override string JustNowString => BelralioResources.Now;
    }
}
