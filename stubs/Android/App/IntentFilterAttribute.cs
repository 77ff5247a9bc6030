// Stand-in: Android.App.IntentFilterAttribute (an intent filter declared on an activity).
namespace Android.App
{
    using System;

    /// <summary>
    /// Lacks Priority, DataPath and other Xamarin.Android properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }

        public string[] Categories { get; set; }

        public string DataScheme { get; set; }

        public string DataHost { get; set; }
    }
}
