/*
 * Holds at most one handler per 16-bit address, which Step consults before each instruction at the
 * program counter. Register fills the slot for its address and raises a count. The action given to
 * the returned object clears that slot and lowers the count. While the count is zero, Evaluate
 * returns Execute without touching the array.
 */
using JetBrains.Annotations;
using TordeBex.OakAsm.Ast;
using System;
using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Cpus
{
    [PublicAPI]
    public sealed class Breakpoints
    {
        private int breakpointCount;
        /// <summary>
        /// One slot per possible ushort address, 0x10000 in all, so an address indexes it directly.
        /// </summary>
        private readonly Func<Opcode, AfterBreakpoint>?[] breakpoints = new Func<Opcode, AfterBreakpoint>?[0x10000];

        internal Breakpoints()
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal AfterBreakpoint Evaluate(ushort programCounter, Opcode opcode) =>
            breakpointCount == 0 ? AfterBreakpoint.Execute : (breakpoints[programCounter]?.Invoke(opcode) ?? AfterBreakpoint.Execute);

        /// <summary>
        /// For cores that decode no OakAsm opcode: handlers that take one get null.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal AfterBreakpoint Evaluate(ushort programCounter) => Evaluate(programCounter, null!);

        public IDisposable Register(ushort address, Action handler) => Register(address, _ =>
        {
            handler();
            return AfterBreakpoint.Execute;
        });

        public IDisposable Register(ushort address, Action<Opcode> handler) => Register(address, opcode =>
        {
            handler.Invoke(opcode);
            return AfterBreakpoint.Execute;
        });

        public IDisposable Register(ushort address, Func<AfterBreakpoint> handler) => Register(address, _ => handler());

        public IDisposable Register(ushort address, Func<Opcode, AfterBreakpoint> handler)
        {
            // A second handler for an address that already has one is refused with
            // ArgumentException rather than replacing the first.
            if (breakpoints[address] != null)
            {
                throw new ArgumentException($"Monitor already registered for address 0x{address:X4}.", nameof(address));
            }

            breakpoints[address] = handler;
            breakpointCount++;
            return new Disposable(() =>
            {
                breakpoints[address] = null;
                breakpointCount--;
            });
        }
    }
}
