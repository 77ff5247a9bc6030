// Stand-in: Android.App.ApplicationAttribute (marks the app's Application class).
namespace Android.App
{
    using System;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }
}
