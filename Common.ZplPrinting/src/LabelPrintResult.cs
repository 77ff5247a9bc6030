/*
 * Outcome of a print: a success flag plus error message text.
 */
namespace Common.ZplPrinting
{
    public class LabelPrintResult
    {
        public bool Success { get; set; }

        public string ErrorMessage { get; set; }
    }
}
