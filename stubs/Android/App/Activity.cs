// Stand-in: Android.App.Activity, with the device's one task: starting an activity creates it and runs OnCreate,
// or hands the intent to the one on top through OnNewIntent, as Android does for single-top activities.
namespace Android.App
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;

    public class Activity : Context
    {
        private static readonly List<Activity> task = new List<Activity>();

        /// <summary>Stand-in: the activity on top of the device's task, or null before the first start.</summary>
        public static Activity Top => task.Count == 0 ? null : task[task.Count - 1];

        public Intent Intent { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        /// <summary>Removes this activity from the device's task.</summary>
        public void Finish()
        {
            task.Remove(this);
        }

        internal static void Start(Intent intent)
        {
            var type = intent.ActivityType ?? Resolve(intent);
            var singleTop = (intent.Flags & ActivityFlags.SingleTop) != 0
                            || type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTop;

            var existing = task.FindLastIndex(a => a.GetType() == type);
            if ((intent.Flags & ActivityFlags.ClearTop) != 0 && existing >= 0)
            {
                // The activities above it are finished; without single-top it is finished too and made anew.
                var keep = singleTop ? existing + 1 : existing;
                task.RemoveRange(keep, task.Count - keep);
            }

            if (singleTop && Top?.GetType() == type)
            {
                Top.OnNewIntent(intent);
                return;
            }

            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            task.Add(activity);
            activity.OnCreate(null);
        }

        /// <summary>Finds the app's activity whose intent filter takes the intent's action, scheme and host.</summary>
        private static Type Resolve(Intent intent)
        {
            var assembly = Application.Context?.GetType().Assembly
                           ?? throw new InvalidOperationException("No application is running to resolve " + intent.Action + ".");
            var type = assembly.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)
                    && (f.DataScheme == null || f.DataScheme == intent.Data?.Scheme)
                    && (f.DataHost == null || f.DataHost == intent.Data?.Host)));
            return type ?? throw new InvalidOperationException("No activity handles " + intent.Action + " " + intent.Data + ".");
        }
    }
}
