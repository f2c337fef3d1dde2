/*
 * Converts objects implementing IHasSerializableState to and from byte arrays, read-only byte
 * lists, streams and BinaryReader/BinaryWriter instances. Each overload ends in the object's own
 * SaveState or LoadState, so the byte layout is decided entirely by the implementing type. Load
 * overloads build a fresh instance with the parameterless constructor and restore into it, while
 * Restore overloads fill an instance the caller already has. Copy clones state by saving into a
 * memory stream, rewinding it, and loading from it.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using TordeBex.OakAsm;

namespace TordeBex.OakEmu
{
    public static class StateSerializer
    {
        /// <summary>
        /// The returned array holds exactly what SaveState wrote, since the memory stream starts
        /// empty.
        /// </summary>
        public static byte[] Save<T>(T serializable)
            where T : IHasSerializableState
        {
            using var stream = new MemoryStream();
            Save(serializable, stream);
            return stream.ToArray();
        }

        public static void Save<T>(T serializable, Stream stream)
            where T : IHasSerializableState
        {
            // leaveOpen keeps the caller's stream usable after this writer is disposed, and
            // disposing the writer flushes its buffered bytes into the stream.
            using var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true);
            serializable.SaveState(writer);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Save<T>(T serializable, BinaryWriter writer)
            where T : IHasSerializableState
        {
            serializable.SaveState(writer);
        }

        /// <summary>
        /// Bytes beyond what LoadState reads are left unread and ignored.
        /// </summary>
        public static T Load<T>(byte[] bytes)
            where T : IHasSerializableState, new()
        {
            var serializable = new T();
            using var stream = new MemoryStream(bytes);
            Restore(serializable, stream);
            return serializable;
        }

        public static void Restore<T>(T serializable, byte[] bytes)
            where T : IHasSerializableState
        {
            using var stream = new MemoryStream(bytes);
            Restore(serializable, stream);
        }
        
        public static T Load<T>(IReadOnlyList<byte> bytes) 
            where T : IHasSerializableState, new()
        {
            var serializable = new T();
            using var stream = new ReadOnlyListStream(bytes);
            Restore(serializable, stream);
            return serializable;
        }

        public static void Restore<T>(T serializable, IReadOnlyList<byte> bytes)
            where T : IHasSerializableState
        {
            using var stream = new ReadOnlyListStream(bytes);
            Restore(serializable, stream);
        }

        public static T Load<T>(Stream stream)
            where T : IHasSerializableState, new()
        {
            var serializable = new T();
            // leaveOpen lets the caller keep reading further data from the same stream after this
            // object is loaded.
            using var reader = new BinaryReader(stream, Encoding.UTF8, leaveOpen: true);
            Restore(serializable, reader);
            return serializable;
        }

        public static void Restore<T>(T serializable, Stream stream)
            where T : IHasSerializableState
        {
            using var reader = new BinaryReader(stream, Encoding.UTF8, leaveOpen: true);
            Restore(serializable, reader);
        }

        public static T Load<T>(BinaryReader reader)
            where T : IHasSerializableState, new()
        {
            var serializable = new T();
            Restore(serializable, reader);
            return serializable;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Restore<T>(T serializable, BinaryReader reader)
            where T : IHasSerializableState => serializable.LoadState(reader);

        /// <summary>
        /// The copy holds only what SaveState writes; anything it skips keeps the value the
        /// parameterless constructor gave it.
        /// </summary>
        public static T Copy<T>(T original)
            where T : IHasSerializableState, new()
        {
            var copy = new T();
            Copy(original, copy);
            return copy;
        }

        public static void Copy<T>(T source, T target)
            where T : IHasSerializableState
        {
            using (var stream = new MemoryStream())
            {
                Save(source, stream);
                // Rewinding is required because Save leaves the position at the end, so LoadState
                // would otherwise start at end of stream.
                stream.Position = 0;
                Restore(target, stream);    
            }
        }
    }
}
