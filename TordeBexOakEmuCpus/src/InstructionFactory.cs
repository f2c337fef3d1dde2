/*
 * Builds once an array mapping every opcode definition key, alternatives included, to one shared
 * Instruction instance. It scans the given assemblies for non-abstract types assignable to
 * Instruction<TEmulator> and creates one of each with its parameterless constructor. It matches
 * them to definitions whose Name equals the class name, and Get then indexes the array by key.
 */
using TordeBex.OakAsm.Ast.Resolution.Opcodes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TordeBex.OakEmu.Cpus
{
    public sealed class InstructionFactory<TEmulator> where TEmulator : CpuEmulator<TEmulator>
    {
        private readonly Instruction<TEmulator>[] instructionCache;

        public InstructionFactory(IReadOnlyList<OpcodeDefinition> opcodeDefinitions, IReadOnlyList<Assembly> instructionAssemblies)
        {
            var allDefinitions = new List<OpcodeDefinition>();
            var maxKey = ushort.MinValue;
            foreach (var definition in opcodeDefinitions)
            {
                maxKey = Math.Max(maxKey, definition.Key);
                allDefinitions.Add(definition);

                foreach (var alternative in definition.Alternatives)
                {
                    maxKey = Math.Max(maxKey, alternative.Key);
                    allDefinitions.Add(alternative);
                }
            }

            // Sized maxKey + 1 so keys index it directly: a largest key of 300 gives 301 slots,
            // and keys that no definition uses stay null.
            instructionCache = new Instruction<TEmulator>[maxKey + 1];
            // ToDictionary throws if two matching types share a simple class name, even in
            // different namespaces.
            var instructions = instructionAssemblies.SelectMany(a => a.GetTypes())
                .Where(t => !t.IsAbstract && t.IsAssignableTo(typeof(Instruction<TEmulator>)))
                .Select(Activator.CreateInstance)
                .Cast<Instruction<TEmulator>>()
                .ToDictionary(m => m.GetType().Name);

            foreach (var definition in allDefinitions)
            {
                // Any definition without a same-named instruction class makes construction fail
                // here.
                this.instructionCache[definition.Key] = instructions.GetValueOrDefault(definition.Name)
                    ?? throw new InvalidOperationException($"No {nameof(Instruction<TEmulator>)} implementation found for {definition.Name}.");
            }
        }

        /// <summary>
        /// No bounds check is made, so the key must come from a definition passed to the
        /// constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Instruction<TEmulator> Get(OpcodeDefinition definition) => Unsafe.Add(ref MemoryMarshal.GetArrayDataReference(instructionCache), definition.Key);
    }
}
