using System;
using Xamarin.Forms;

namespace Common.Core.Helpers
{
    public static class SkypeService
    {
        /// <summary>
        /// Starts a Skype call to the name through the Skype app.
        /// </summary>
        public static void CallSkype(string skypeName)
        {
            Device.OpenUri(new Uri($"skype:{skypeName}?call"));
        }
    }
}
