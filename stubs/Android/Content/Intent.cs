// Stand-in: Android.Content.Intent (what to start: an activity type, or an action with data; plus string extras).
namespace Android.Content
{
    using System;
    using Android.OS;

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        public Intent()
        {
        }

        public Intent(Context packageContext, Type type)
        {
            ActivityType = type;
        }

        /// <summary>The activity named by the intent; null for an intent resolved through intent filters.</summary>
        internal Type ActivityType { get; }

        public string Action { get; private set; }

        public Android.Net.Uri Data { get; private set; }

        /// <summary>Null until an extra is put, as on Android.</summary>
        public Bundle Extras { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            if (Extras == null)
            {
                Extras = new Bundle();
            }

            Extras.PutString(name, value);
            return this;
        }

        public string GetStringExtra(string name)
        {
            return Extras?.GetString(name);
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }
}
