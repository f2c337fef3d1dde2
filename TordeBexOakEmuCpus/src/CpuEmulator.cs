/*
 * Base for CPU emulators whose derived class passes itself as TSelf, so instructions receive the
 * concrete emulator. Step decodes the opcode at the program counter from Memory and may print it.
 * It then asks Breakpoints what to do and runs the instruction the InstructionFactory maps to the
 * opcode's definition, advancing ProgramCounter and TStates. Run and RunUntilAddressReached repeat
 * Step until it returns false or their own limit is met. Reset, also called by the constructor,
 * clears Memory and TStates.
 */
using JetBrains.Annotations;
using TordeBex.OakAsm.Ast;
using TordeBex.OakAsm.Ast.Resolution.Opcodes;
using TordeBex.OakAsm.Disassembly;
using TordeBex.OakAsm.Disassembly.OpcodeReader;
using TordeBex.OakAsm.Formatting;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Cpus
{
    [PublicAPI]
    public abstract class CpuEmulator<TSelf> where TSelf : CpuEmulator<TSelf>
    {
        private readonly InstructionFactory<TSelf> instructionFactory;
        private readonly TSelf emulator;
        private ulong tStates;

        protected CpuEmulator(IReadOnlyList<OpcodeDefinition> opcodeDefinitions, params Assembly[] instructionAssemblies)
        {
            this.emulator = (TSelf)this;
            this.instructionFactory = new InstructionFactory<TSelf>(opcodeDefinitions, instructionAssemblies);
            this.OpcodeReader = new TrieCachedOpcodeReader(new OpcodeInstructionLookup(opcodeDefinitions));
            Reset();
        }

        public Memory Memory { get; } = new Memory();
        protected IOpcodeReader OpcodeReader { get; }
        public Breakpoints Breakpoints { get; } = new Breakpoints();
        public TextWriter? DebugOutput { get; set; }
        public bool IsHalted { get; set; }

        protected abstract ushort ProgramCounter { get; set; }

        public ulong TStates
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => this.tStates;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => tStates = value;
        }

        /// <summary>
        /// The do-while always takes at least one step, even if TStates already reaches the
        /// maximum. The budget is checked only between steps, so it can be overshot: with a maximum
        /// of 100 and TStates at 98, a 4-state step ends at 102 and, if
        /// throwOnPassingMaximumTStates is set, throws TimeoutException.
        /// </summary>
        public void Run(ulong maximumTStates = long.MaxValue, bool stopOnHalted = true, bool throwOnPassingMaximumTStates = true)
        {
            do
            {
                if (!Step() || (stopOnHalted && IsHalted))
                {
                    return;
                }
            } while (TStates < maximumTStates);

            if (throwOnPassingMaximumTStates)
            {
                throw new TimeoutException();
            }
        }

        public void RunUntilAddressReached(ushort address)
        {
            // The address is compared only after each step, so if the program counter already
            // equals it, at least one step still runs.
            while (Step() && ProgramCounter != address)
            {
            }
        }

        /// <summary>
        ///   This is slower than simply reading <see cref="TStates" /> before and after a call to <see cref="Step()" />.
        /// </summary>
        public bool Step(out int tStatesElapsed)
        {
            var tStatesBefore = TStates;
            var result = Step();

            tStatesElapsed = (int)(TStates - tStatesBefore);
            return result;
        }

        public bool Step()
        {
            // Kept because the instruction may change ProgramCounter, and advancing must start
            // from the address the opcode was read from.
            var pcBefore = ProgramCounter;
            // The memory reader's address wraps, so an instruction near the top of memory can read
            // bytes that continue from address zero.
            var opcode = OpcodeReader.Read(Memory.CreateMemoryReader(pcBefore));

            if (DebugOutput is not null)
            {
                WriteDebugOutput(DebugOutput, opcode);
                DebugOutput.WriteLine();
            }

            var result = Breakpoints.Evaluate(pcBefore, opcode);
            var definition = opcode.UnsafeGetDefinition();

            bool advance;
            switch (result)
            {
                case AfterBreakpoint.Execute:
                    var instruction = instructionFactory.Get(definition);
                    // If BeforeExecute returns false, nothing runs or advances, yet Step still
                    // returns true, so the next Step reads the same address again.
                    if (BeforeExecute(definition))
                    {
                        instruction.Execute(this.emulator, opcode);
                        if (instruction.ShouldAdvance)
                        {
                            // Only instructions with ShouldAdvance get the definition's length and
                            // TStates1 added; the others set ProgramCounter and TStates
                            // themselves. The ushort cast wraps, e.g. 0xFFFE plus a 3-byte length
                            // gives 0x0001.
                            ProgramCounter = (ushort)(pcBefore + definition.Length);
                            TStates += definition.TStates1;
                        }

                        AfterExecute();
                    }

                    return true;

                case AfterBreakpoint.Skip:
                case AfterBreakpoint.SkipThenStop:
                    advance = true;
                    break;

                // Nothing and Stop leave ProgramCounter unchanged; with Nothing, Step returns true
                // and the next call reaches the same breakpoint again.
                default:
                    advance = false;
                    break;
            }

            if (advance)
            {
                ProgramCounter = (ushort)(pcBefore + definition.Length);
                TStates += definition.TStates1;
            }

            return result != AfterBreakpoint.Stop && result != AfterBreakpoint.SkipThenStop;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected virtual bool BeforeExecute(OpcodeDefinition definition) => true;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected virtual void AfterExecute()
        {
        }

        private void WriteDebugOutput(TextWriter debug, Opcode opcode)
        {
            var written = 0;
            WriteDebugOutput(debug, opcode, ref written);
        }

        protected virtual void WriteDebugOutput(TextWriter debug, Opcode opcode, ref int written)
        {
            // Printed before execution, so this is still the opcode's address. The 8 characters
            // counted are "0x", four hex digits and ": ", and written carries the line length to
            // overrides.
            debug.Write($"0x{this.ProgramCounter:X4}: ");
            written += 8;
            var text = AssemblyFormatter.Default.Write(opcode);
            debug.Write(text);
            written += text.Length;
        }

        public virtual void Reset()
        {
            this.Memory.Clear();
            TStates = 0;
        }
    }
}
