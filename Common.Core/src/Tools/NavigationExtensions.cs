using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Common.Core.Tools
{
    /// <summary>
    /// Navigation that ignores a push or pop while another one runs or while navigation is
    /// locked, so a double tap opens or closes only one page. The lock is app-wide: pages of one
    /// navigation stack each have their own INavigation object.
    /// Callers do not await these methods; the returned task ends when the navigation has
    /// finished, or at once when it was ignored.
    /// </summary>
    public static class NavigationExtensions
    {
        private static readonly object _sync = new object();
        private static bool _isLocked;
        // Changes with every lock, so a delayed unlock does not end a later lock.
        private static int _lockVersion;

        public static Task SmartPush(this INavigation navigation, Page page, bool animated = true)
        {
            return navigate(() => navigation.PushAsync(page, animated));
        }

        public static Task SmartPop(this INavigation navigation, bool animated = true)
        {
            return navigate(() => navigation.PopAsync(animated));
        }

        public static Task SmartPopModal(this INavigation navigation, bool animated)
        {
            return navigate(() => navigation.PopModalAsync(animated));
        }

        /// <summary>
        /// Pops to the root even while navigation is locked: a caller that locked navigation to
        /// replace the stack finishes with this call before it unlocks.
        /// </summary>
        public static Task SmartPopToRoot(this INavigation navigation)
        {
            return Device.InvokeOnMainThreadAsync(() => navigation.PopToRootAsync());
        }

        /// <summary>
        /// Makes the Smart push and pop methods do nothing until UnLockNavigation.
        /// </summary>
        public static void LockNavigation(this INavigation navigation)
        {
            tryLock(out _, true);
        }

        /// <summary>
        /// Unlocks at once for a delay of 0 or less, otherwise after the delay unless navigation
        /// has been locked again in the meantime.
        /// </summary>
        public static void UnLockNavigation(this INavigation navigation, int delayMs)
        {
            int version;
            lock (_sync)
            {
                version = _lockVersion;
            }
            if (delayMs <= 0)
            {
                unlock(version);
                return;
            }
            Task.Delay(delayMs).ContinueWith(task => unlock(version));
        }

        private static Task navigate(Func<Task> navigation)
        {
            if (!tryLock(out int version, false))
            {
                return Task.CompletedTask;
            }
            return Device.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    await navigation();
                }
                finally
                {
                    unlock(version);
                }
            });
        }

        private static bool tryLock(out int version, bool force)
        {
            lock (_sync)
            {
                version = _lockVersion;
                if (_isLocked && !force)
                {
                    return false;
                }
                _isLocked = true;
                version = ++_lockVersion;
                return true;
            }
        }

        private static void unlock(int version)
        {
            lock (_sync)
            {
                if (_lockVersion == version)
                {
                    _isLocked = false;
                }
            }
        }
    }
}
