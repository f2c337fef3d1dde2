/*
 * A shared do-nothing IDisposable; the private constructor leaves Instance as its only object.
 */
using System;

namespace TordeBex.OakEmu
{
    public sealed class NullDisposable : IDisposable
    {
        public static readonly IDisposable Instance = new NullDisposable();

        private NullDisposable()
        {
        }

        public void Dispose()
        {
        }
    }
}
