/*
 * Writes an object to a writer; TryGetSerializedSize defaults to false, which makes
 * BinarySerializer fall back to a growable stream.
 */
namespace TordeBex.OakEmu.Serialization
{
    public interface IBinarySerializable
    {
        void BinarySerialize<TWriter>(ref TWriter writer)
            where TWriter : IBinaryWriter, allows ref struct;

        bool TryGetSerializedSize(out int size)
        {
            size = 0;
            return false;
        }
    }
}
