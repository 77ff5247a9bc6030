// Stand-in: Android.App.Application (the app process's application object).
namespace Android.App
{
    using System;
    using Android.Content;
    using Android.Runtime;

    public class Application : Context
    {
        protected Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
            Context = this;
        }

        /// <summary>The running application's context.</summary>
        public static Context Context { get; private set; }

        public virtual void OnCreate()
        {
        }
    }
}
