/*
 * Single-character message type codes. The text request code is a single space, not an empty
 * string.
 */
namespace Belralio.Helpers
{
    public class MessageTypes
    {
        public const string TextRequest = " ";
        public const string BarcodeRequest = "B";
        public const string IntegerRequest = "I";
        public const string DecimalRequest = "D";
        public const string Finish = "F";
    }
}
