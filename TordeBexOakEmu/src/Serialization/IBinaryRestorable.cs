/*
 * Restores state into an existing instance from a reader rather than creating a new one.
 */
namespace TordeBex.OakEmu.Serialization
{
    public interface IBinaryRestorable : IBinarySerializable
    {
        void BinaryRestore<TReader>(ref TReader reader)
            where TReader : IBinaryReader, allows ref struct;
    }
}
