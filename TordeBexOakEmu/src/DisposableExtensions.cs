/*
 * Disposes each item of a sequence in turn, swallowing any exception from one item so the rest
 * still get disposed.
 */
using System;
using System.Collections.Generic;

namespace TordeBex.OakEmu
{
    public static class DisposableExtensions
    {
        public static void Dispose<T>(this IEnumerable<T> disposables)
            where T : IDisposable
        {
            foreach (var disposable in disposables)
            {
                try
                {
                    disposable.Dispose();
                }
                catch
                {
                    // Ignore exceptions.
                }
            }
        }
    }
}
