/*
 * Produces GIF image data from a sequence of colour enum values using LZW compression. The public
 * Encode writes the minimum code size byte, then the bytes from the private Encode cut into
 * length-prefixed sub-blocks, then a zero terminator. The private Encode walks a trie of known
 * sequences, with one child slot per enum value. Whenever the current sequence cannot be extended,
 * it emits that sequence's code through the bit buffer and adds the extended sequence as a new
 * code. InitializeCodeTable starts and resets that table and emits a clear code.
 */
using System.IO;
using System.Runtime.InteropServices;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Screen.Gif;

/// <summary>
///     Implements LZW for GIF.
/// </summary>
/// <remarks>
///     This uses colours as the codes, and is not completely generic.
/// </remarks>
internal static class Lzw<TColourEnum> where TColourEnum : struct, Enum
{
    public static readonly byte MinimumCodeSize = (byte)(GlobalColourTable<TColourEnum>.Size + 1);

    private static readonly byte FirstCodeSize = (byte)(MinimumCodeSize + 1);
    private static readonly int NumberOfValues = Enum.GetValues<TColourEnum>().Length;
    /// <summary>
    /// The two control codes follow the colour codes: with four enum values the clear code is 4,
    /// end of information is 5, and new sequences start at 6.
    /// </summary>
    private static readonly int ClearCode = NumberOfValues;
    private static readonly int EndOfInformationCode = NumberOfValues + 1;

    public static void Encode(Stream stream, IEnumerable<TColourEnum> colours)
    {
        stream.WriteByte(MinimumCodeSize);

        // Chunk(255) keeps each sub-block within what its one-byte length prefix can hold.
        foreach (var chunk in Encode(colours).SelectMany(b => b).Chunk(255))
        {
            stream.WriteByte((byte)chunk.Length);
            stream.Write(chunk);
        }

        // End of information.
        stream.WriteByte(0);
    }

    private static IEnumerable<IEnumerable<byte>> Encode(IEnumerable<TColourEnum> colours)
    {
        using var enumerator = colours.GetEnumerator();
        if (!enumerator.MoveNext())
        {
            throw new InvalidOperationException($"{nameof(colours)} is empty.");
        }

        State state = default;
        state.BitBuffer = new BitBuffer();
        state.CodeSizeInBits = FirstCodeSize;
        yield return InitializeCodeTable(ref state);

        var node = state.CodeTable.Children[Convert.ToInt32(enumerator.Current)];

        while (enumerator.MoveNext())
        {
            var value = Convert.ToInt32(enumerator.Current);
            var nextNode = node.Children[value];

            if (nextNode.Empty)
            {
                yield return state.BitBuffer.AddCode(state.CodeSizeInBits, node.Code);

                var codeNode = new TrieNode(state.Count);
                node.Children[value] = codeNode;
                node = state.CodeTable.Children[value];

                // At 4096 codes the table is reset and a clear code is emitted; continue skips
                // Count++ because Count has already been reset.
                if (state.Count == 4096)
                {
                    yield return InitializeCodeTable(ref state);
                    node = state.CodeTable.Children[value];
                    continue;
                }
                else if (state.Count == state.IncreaseCodeSizeAt)
                {
                    // Once the code just added equals IncreaseCodeSizeAt, later codes need one
                    // more bit, and the next threshold doubles.
                    state.CodeSizeInBits++;
                    state.IncreaseCodeSizeAt = 1 << state.CodeSizeInBits;
                }

                state.Count++;
            }
            else
            {
                node = nextNode;
            }
        }

        yield return state.BitBuffer.AddCode(state.CodeSizeInBits, node.Code);

        yield return state.BitBuffer.AddCode(state.CodeSizeInBits, EndOfInformationCode);
        yield return state.BitBuffer.GetRemaining();
    }

    private static IEnumerable<byte> InitializeCodeTable(ref State state)
    {
        var clear = state.BitBuffer.AddCode(state.CodeSizeInBits, ClearCode);

        // The root's code is never emitted because every walk starts at one of its children.
        state.CodeTable = new TrieNode(int.MinValue);
        for (var i = 0; i < NumberOfValues; i++)
        {
            state.CodeTable.Children[i] = new TrieNode(i);
        }

        state.Count = EndOfInformationCode + 1;
        state.CodeSizeInBits = FirstCodeSize;
        state.IncreaseCodeSizeAt = 1 << state.CodeSizeInBits;

        return clear;
    }

    private readonly struct TrieNode(int code)
    {
        /// <summary>
        /// Unassigned slots in a Children array hold default nodes whose Children is null.
        /// </summary>
        public bool Empty => Children is null;
        public int Code { get; } = code;
        public TrieNode[] Children { get; } = new TrieNode[NumberOfValues];
    }

    [StructLayout(LayoutKind.Auto)]
    private struct State
    {
        public BitBuffer BitBuffer;
        public byte CodeSizeInBits;
        public TrieNode CodeTable;
        public int Count;
        public int IncreaseCodeSizeAt;
    }
}
