/*
 * Adds a static factory that builds a new TSelf from a reader, letting generic code construct
 * instances straight from serialized bytes.
 */
namespace TordeBex.OakEmu.Serialization
{
    public interface IBinaryDeserializable<out TSelf> : IBinarySerializable
        where TSelf : IBinaryDeserializable<TSelf>
    {
        static abstract TSelf BinaryDeserialize<TReader>(ref TReader reader)
            where TReader : IBinaryReader, allows ref struct;
    }
}
