/*
 * Request options: anonymous access, a custom URL, a cancellation token and a connect attempt
 * count, three by default.
 */
using System.Threading;

namespace Common.Core
{
    public class ExecuteParameters
    {
        public bool IsAnonymous { get; set; }
        public string CustomUrl { get; set; }
        public int TryConnectCount { get; set; }
        public CancellationToken CancellationToken { get; set; }

        public ExecuteParameters()
        {
            TryConnectCount = 3;
        }
    }
}
