/*
 * Sends label strings to an IP address and returns a LabelPrintResult.
 */
using System.Collections.Generic;

namespace Common.ZplPrinting
{
    public interface IPrintingService
    {
        LabelPrintResult Print(string ipAddress, List<string> labels);
    }
}
