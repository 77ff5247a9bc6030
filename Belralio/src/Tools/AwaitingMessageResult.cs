/*
 * Marks a view model as waiting for a message result for the lifetime of a disposable scope:
 * construction queues setting IsAwaitingMessageResult to true on the main thread, and Dispose
 * queues setting it back to false.
 */
using System;
using Xamarin.Forms;

namespace Belralio.Tools
{
    public class AwaitingMessageResult : IDisposable
    {
        private readonly IAwaitingMessageSender _viewmodel;
        private readonly object _sync = new object();

        public AwaitingMessageResult(IAwaitingMessageSender viewmodel)
        {
            _viewmodel = viewmodel;
            Device.BeginInvokeOnMainThread(() =>
            {
                lock(_sync)
                {
                    _viewmodel.IsAwaitingMessageResult = true;
                }
            });
        }

        public void Dispose()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                lock (_sync)
                {
                   _viewmodel.IsAwaitingMessageResult = false;
                }
            });
        }
    }
}
