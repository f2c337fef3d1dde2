/*
 * Wraps an action so it runs on the first Dispose call only; the interlocked flag stops repeated
 * or concurrent calls from running it again.
 */
using System;
using System.Threading;

namespace TordeBex.OakEmu
{
    public sealed class Disposable : IDisposable
    {
        private Action action;
        private int disposed;

        public Disposable(Action action)
        {
            this.action = action;
        }

        public void Dispose()
        {
            if (Interlocked.CompareExchange(ref disposed, 1, 0) == 0)
            {
                action.Invoke();
            }
        }
    }
}
