using TordeBex.OakAsm.Ast;

namespace TordeBex.OakEmu.Cpus
{
    /// <summary>
    ///   Instructions should be immutable state like registers on the emulator. They are intended to be singletons, once
    ///   created by the <see cref="InstructionFactory{TEmulator}" />for the emulator, and are passed an instance of a
    ///   <typeparamref name="TEmulator" /> when executed. <see cref="Z80.Z80Emulator" /> for an example.
    /// </summary>
    public abstract class Instruction<TEmulator> where TEmulator : CpuEmulator<TEmulator>
    {
        /// <summary>
        /// Pass false for instructions that write the program counter themselves, so Step does not
        /// advance it afterwards.
        /// </summary>
        protected Instruction(bool shouldAdvance = true) => ShouldAdvance = shouldAdvance;

        public bool ShouldAdvance { get; }

        public abstract void Execute(TEmulator emulator, Opcode opcode);
    }
}
