using System;
using System.Threading.Tasks;

namespace Common.Core.Helpers
{
    /// <summary>
    /// Runs an async call to its end on the calling thread; the call itself runs on the thread pool,
    /// so work it posts back to the main thread cannot deadlock on a captured context.
    /// </summary>
    public static class AsyncHelpers
    {
        public static T RunSync<T>(Func<Task<T>> func) => Task.Run(func).GetAwaiter().GetResult();

        public static void RunSync(Func<Task> func) => Task.Run(func).GetAwaiter().GetResult();
    }
}
