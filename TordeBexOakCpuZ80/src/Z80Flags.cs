/*
 * Exposes eight abstract boolean get/set properties, one per flag, so each subclass decides how
 * the flags are stored and read.
 */
namespace TordeBex.OakCpu.Z80
{
    public abstract partial class Z80Flags
    {
        public abstract bool C { get; set; }
        public abstract bool N { get; set; }
        public abstract bool PV { get; set; }
        public abstract bool X { get; set; }
        public abstract bool H { get; set; }
        public abstract bool Y { get; set; }
        public abstract bool Z { get; set; }
        public abstract bool S { get; set; }
    }
}
