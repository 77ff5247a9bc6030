// Stand-in: Android.App.ActivityAttribute (an activity's manifest entry).
namespace Android.App
{
    using System;
    using Android.Content.PM;

    /// <summary>
    /// Lacks properties Xamarin.Android's version has, such as Name and Exported.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }

        public LaunchMode LaunchMode { get; set; }

        public bool AlwaysRetainTaskState { get; set; }

        public bool StateNotNeeded { get; set; }
    }
}
