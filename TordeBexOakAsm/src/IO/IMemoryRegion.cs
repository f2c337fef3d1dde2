/*
 * Describes a read-only byte list placed at a Location that can copy its bytes into a target list.
 */
namespace TordeBex.OakAsm.IO;

public interface IMemoryRegion : IReadOnlyList<byte>
{
    Location Location { get; }

    void CopyTo(IList<byte> target);
}
