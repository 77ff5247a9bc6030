using Common.Core.Controls;

namespace Common.Core.Interfaces
{
    /// <summary>
    /// Prints the file shown in the view; registered on the platform side.
    /// </summary>
    public interface IWebViewPrintService
    {
        void Print(WebViewPrint view, string filePath);
    }
}
