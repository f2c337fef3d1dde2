/*
 * Contract for objects that write and read their own binary state.
 */
using System.IO;

namespace TordeBex.OakEmu;

public interface IHasSerializableState
{
    void SaveState(BinaryWriter writer);

    void LoadState(BinaryReader reader);
}
