/*
 * Draws one frame in beam order, two pixels per T-state, and keeps the border and display bytes in
 * step with the beam. Display fetch events go through CaptureDisplayFetch, which pairs each pixel
 * byte with the attribute fetched just after it and queues the pair. OutputTState takes the pair
 * for each display byte from that queue, or reads memory directly if no matching capture exists.
 * Border writes made between StartFrame and EndFrame are stored as chunk indices and applied when
 * the beam reaches that chunk. Serialize and Restore use a fixed-size block, padding both queues
 * to their maximum counts.
 */
using TordeBex.OakEmu.Machines.ZXSpectrum.Screen;
using TordeBex.OakEmu.Serialization;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Accurate;

/// <summary>
/// Beam-order ULA output emulation for the accurate video strategy.
/// </summary>
internal sealed class UlaVideo
{
    private const int DisplayByteWidth = 8;
    private const int DisplayColumns = 32;
    private const int MaxFetchedDisplayPairsCount = 8;
    /// <summary>
    /// A chunk is 4 T-states, so 8 pixels at two pixels per T-state. Chunk indices count 56 per
    /// line, so the chunk for a line and T-state is line * 56 + T-state / 4.
    /// </summary>
    private const int TStatesPerChunk = 4;
    private const int ChunksPerLine = 56;
    /// <summary>
    /// 44 chunks * 4 T-states * 2 pixels = 352 pixels, the same visible width that OutputTState
    /// cuts off at.
    /// </summary>
    private const int VisibleChunksPerLine = 44;
    /// <summary>
    /// Border writes whose target row is in the top 48 visible rows are mapped with this offset.
    /// All other rows use NonTopBorderChangeTStateOffset (see TryGetBorderChangeChunk).
    /// </summary>
    private const int TopBorderChangeTStateOffset = 21;
    private const int NonTopBorderChangeTStateOffset = 24;

    private readonly Memory memory;
    private readonly Queue<DisplayPair> fetchedDisplayPairs;

    /// <summary>
    /// Holds the pixel byte from the latest pixel fetch until the attribute fetch for the same
    /// position arrives.
    /// </summary>
    private bool hasPendingFetchedDisplayByte;
    private int pendingFetchedDisplayY;
    private int pendingFetchedDisplayByteX;
    private byte pendingFetchedDisplayByte;

    /// <summary>
    /// The pixel/attribute pair now being drawn. It stays in use until the beam reaches a different
    /// display byte.
    /// </summary>
    private bool hasActiveDisplayPair;
    private int activeDisplayY;
    private int activeDisplayByteX;
    private byte activeDisplayByte;
    private byte activeAttribute;

    /// <summary>
    /// The colour drawn for border pixels now. ConsumeBorderChanges moves it forward as the beam
    /// passes queued changes.
    /// </summary>
    private PixelColour outputBorderColour;
    private bool acceptingBorderChanges;
    private readonly List<BorderChange> pendingBorderChanges;

    /// <summary>
    /// The queue caps here and at MaxFetchedDisplayPairsCount bound only the serialized form.
    /// Serialize throws if either queue holds more.
    /// </summary>
    private const int MaxPendingBorderChangeCount = 8;
    private const int DisplayPairSerializedSize = 10;
    private const int BorderChangeSerializedSize = 5;
    /// <summary>
    /// Adds up to 151 bytes: 25 bytes of fields and count before the pair slots, 8 * 10 bytes of
    /// pair slots, 6 bytes of border colour, flag and count, and 8 * 5 bytes of border-change
    /// slots. A pair slot is two ints plus two bytes; a change slot is an int plus the colour
    /// counted as one byte.
    /// </summary>
    internal const int SerializedSize =
        sizeof(bool)                               + sizeof(int)                            + sizeof(int)
        + sizeof(byte)                             + sizeof(byte)                           + sizeof(bool)
        + sizeof(int)                              + sizeof(int)                            + sizeof(byte)
        + sizeof(int)                              + (MaxFetchedDisplayPairsCount  * DisplayPairSerializedSize)
        + sizeof(byte)                             + sizeof(bool)                           + sizeof(int)
        + (MaxPendingBorderChangeCount * BorderChangeSerializedSize);

    /// <summary>
    /// Initialises a new instance of the <see cref="UlaVideo"/> class.
    /// </summary>
    /// <param name="memory">Memory visible to the ULA.</param>
    public UlaVideo(Memory memory)
    {
        this.memory = memory;
        fetchedDisplayPairs = new Queue<DisplayPair>(MaxFetchedDisplayPairsCount);
        // A value of -1 marks no display position, so a real fetch at (0, 0) can never match it by
        // chance.
        pendingFetchedDisplayY = -1;
        pendingFetchedDisplayByteX = -1;
        activeDisplayY = -1;
        activeDisplayByteX = -1;
        pendingBorderChanges = [];
    }

    /// <summary>
    /// Resets transient display state.
    /// </summary>
    internal void Reset()
    {
        // Unlike StartFrame, this stops border changes from being accepted and leaves
        // outputBorderColour as it is.
        ResetDisplayState();
        pendingBorderChanges.Clear();
        acceptingBorderChanges = false;
    }

    /// <summary>
    /// Starts accumulating border changes for a frame.
    /// </summary>
    /// <param name="borderColour">The border colour already visible at the start of the frame.</param>
    internal void StartFrame(PixelColour borderColour)
    {
        ResetDisplayState();
        pendingBorderChanges.Clear();
        // Changes queued later are compared against this colour until one of them takes effect.
        outputBorderColour = borderColour;
        acceptingBorderChanges = true;
    }

    /// <summary>
    /// Stops accepting border changes after a completed frame.
    /// </summary>
    internal void EndFrame()
    {
        acceptingBorderChanges = false;
    }

    /// <summary>
    /// Captures ROM or RAM data for a beam display-fetch event.
    /// </summary>
    /// <param name="counters">The beam counter values.</param>
    internal void CaptureDisplayFetch(UlaCounters counters)
    {
        // Inside each 8-T-state display group the schedule gives pixel, attribute, pixel,
        // attribute for bytes 2k and 2k+1, then four T-states with no fetch. For example, display
        // T-state 10 is the pixel fetch for byte 3, and 11 is its attribute.
        if (UlaFetchSchedule.GetDisplayFetchAt(counters.Line, counters.TStateInLine) is not { } fetch)
        {
            return;
        }

        // A pixel fetch always replaces any earlier pending byte, even one whose attribute never
        // arrived.
        if (!fetch.IsAttribute)
        {
            pendingFetchedDisplayY = fetch.DisplayY;
            pendingFetchedDisplayByteX = fetch.DisplayByteX;
            pendingFetchedDisplayByte = memory.ReadByte(fetch.Address);
            hasPendingFetchedDisplayByte = true;
            return;
        }

        // An attribute counts only if it matches the pending pixel's line and byte column.
        // Otherwise it is dropped, and the drawing code later falls back to reading memory.
        if (!hasPendingFetchedDisplayByte || pendingFetchedDisplayY != fetch.DisplayY || pendingFetchedDisplayByteX != fetch.DisplayByteX)
        {
            return;
        }

        fetchedDisplayPairs.Enqueue(new DisplayPair(fetch.DisplayY, fetch.DisplayByteX, pendingFetchedDisplayByte, memory.ReadByte(fetch.Address)));
        ClearPendingFetchedDisplayByte();
    }

    /// <summary>
    /// Queues a border colour change for the beam chunk corresponding to the frame T-state.
    /// </summary>
    /// <param name="tStatesInCurrentFrame">Absolute T-state within the current frame.</param>
    /// <param name="colour">The requested border colour.</param>
    internal void QueueBorderChange(int tStatesInCurrentFrame, Colour colour)
    {
        if (!acceptingBorderChanges || !TryGetBorderChangeChunk(tStatesInCurrentFrame, out var chunkIndex))
        {
            return;
        }

        var pixelColour = (PixelColour)colour;
        // Compares against the colour that will be showing after all queued changes, so writing
        // the same colour again adds nothing.
        var currentColour = pendingBorderChanges.Count == 0
            ? outputBorderColour
            : pendingBorderChanges[^1].Colour;
        if (currentColour == pixelColour)
        {
            return;
        }

        // Several writes that land in one chunk collapse into one entry, and the last colour wins.
        if (pendingBorderChanges.Count != 0 && pendingBorderChanges[^1].ChunkIndex == chunkIndex)
        {
            pendingBorderChanges[^1] = new BorderChange(chunkIndex, pixelColour);
            return;
        }

        pendingBorderChanges.Add(new BorderChange(chunkIndex, pixelColour));
    }

    /// <summary>
    /// Outputs the pixel associated with the current beam T-state, if any.
    /// </summary>
    /// <param name="counters">The beam counter values.</param>
    /// <param name="image">The pixel image being constructed.</param>
    /// <param name="flash">Whether the flash attribute phase is active.</param>
    internal void OutputTState(UlaCounters counters, PixelImage image, bool flash)
    {
        var y = counters.VisibleY;
        // A negative VisibleY means the beam is on a line outside the visible image.
        if (y < 0)
        {
            return;
        }

        var tStateInLine = counters.TStateInLine;
        // Changes are applied only on chunk boundaries, so a change is never shown part-way
        // through a chunk. This runs before the width check, so changes that land in the clamped
        // chunk 44 still take effect on that line.
        if (pendingBorderChanges.Count != 0 && tStateInLine % TStatesPerChunk == 0)
        {
            ConsumeBorderChanges((y * ChunksPerLine) + (tStateInLine / TStatesPerChunk));
        }

        var x = counters.VisibleX;
        // Past 352 pixels the beam is outside the visible width, so nothing is drawn.
        if (x >= 352)
        {
            return;
        }

        // Display pixels cover x 48 to 303, which is 256 pixels, or 32 bytes of 8. Every other
        // visible position is border.
        if (counters.IsDisplayLine && x >= 48 && x < 304)
        {
            var relativeX = x - 48;
            var pixelInDisplayByte = relativeX % DisplayByteWidth;
            // x moves in steps of two, so the pixel index is 0, 2, 4 or 6. A new pair is chosen
            // only at the start of each byte; for example x = 64 gives byte 2, pixel 0.
            if (pixelInDisplayByte == 0)
            {
                EnsureDisplayPair(counters.DisplayY, relativeX / DisplayByteWidth);
            }

            image.UnsafeSet(x, y, GetDisplayColour(pixelInDisplayByte, flash));
            image.UnsafeSet(x + 1, y, GetDisplayColour(pixelInDisplayByte + 1, flash));
        }
        else
        {
            image.UnsafeSet(x, y, outputBorderColour);
            image.UnsafeSet(x + 1, y, outputBorderColour);
        }
    }

    private void ConsumeBorderChanges(int beamChunkIndex)
    {
        // Applies, in list order, every change whose chunk the beam has reached or passed. This
        // also covers changes for chunks the beam skipped.
        while (pendingBorderChanges.Count != 0 && pendingBorderChanges[0].ChunkIndex <= beamChunkIndex)
        {
            outputBorderColour = pendingBorderChanges[0].Colour;
            pendingBorderChanges.RemoveAt(0);
        }
    }

    private PixelColour GetDisplayColour(int pixelInDisplayByte, bool flash)
    {
        // Bit 7 is the leftmost pixel. For example, pixel 2 tests mask 0x20.
        var isSet = (activeDisplayByte & (0x80 >> pixelInDisplayByte)) != 0;
        return ScreenAttribute.GetPixelColour(activeAttribute, isSet, flash);
    }

    private static bool TryGetBorderChangeChunk(int tStatesInCurrentFrame, out int chunkIndex)
    {
        // First maps the write with the non-top offset, and uses the top offset only if the result
        // falls in the top 48 rows. The second result is checked again, because it can be before
        // the visible start.
        var visibleOffset = GetVisibleOffset(tStatesInCurrentFrame, NonTopBorderChangeTStateOffset);
        if (visibleOffset < 0)
        {
            chunkIndex = 0;
            return false;
        }

        var y = visibleOffset / UlaTiming.TStatesPerLine;
        if (y < 48)
        {
            visibleOffset = GetVisibleOffset(tStatesInCurrentFrame, TopBorderChangeTStateOffset);
            if (visibleOffset < 0)
            {
                chunkIndex = 0;
                return false;
            }

            y = visibleOffset / UlaTiming.TStatesPerLine;
        }

        // Rows from 296 on are below the visible image, so the write is ignored.
        if (y >= 296)
        {
            chunkIndex = 0;
            return false;
        }

        var visibleX = visibleOffset - (y * UlaTiming.TStatesPerLine);
        // Writes later in the line than the 44 visible chunks are clamped to chunk 44.
        // ConsumeBorderChanges then applies them before the next line starts.
        var chunkInLine = Math.Min(visibleX / TStatesPerChunk, VisibleChunksPerLine);
        chunkIndex = (y * ChunksPerLine) + chunkInLine;
        return true;
    }

    private static int GetVisibleOffset(int tStatesInCurrentFrame, int tStateOffset)
    {
        return tStatesInCurrentFrame + tStateOffset - UlaTiming.VisibleStartTState;
    }

    private void EnsureDisplayPair(int displayY, int displayByteX)
    {
        // The same byte is drawn over four T-states, so later calls reuse the active pair without
        // touching the queue.
        if (hasActiveDisplayPair && activeDisplayY == displayY && activeDisplayByteX == displayByteX)
        {
            return;
        }

        while (fetchedDisplayPairs.Count != 0)
        {
            var candidate = fetchedDisplayPairs.Peek();
            var comparison = CompareDisplayPositions(candidate.DisplayY, candidate.DisplayByteX, displayY, displayByteX);
            // Queued pairs before the requested position can no longer be drawn, so they are
            // dropped. Pairs after it are kept for later bytes.
            if (comparison < 0)
            {
                fetchedDisplayPairs.Dequeue();
            }
            else if (comparison == 0)
            {
                SetActiveDisplayPair(fetchedDisplayPairs.Dequeue());
                return;
            }
            else
            {
                break;
            }
        }

        // With no captured pair, the bytes are read from memory as they are at draw time.
        SetActiveDisplayPair(LoadDisplayPair(displayY, displayByteX));
    }

    private DisplayPair LoadDisplayPair(int displayY, int displayByteX)
    {
        // The lookup takes a pixel x coordinate, so the byte column is multiplied by 8.
        var address = ScreenAddressLookup.UnsafeGet(displayByteX * DisplayByteWidth, displayY);
        return new DisplayPair(displayY, displayByteX, memory.ReadByte(address.PixelAddress), memory.ReadByte(address.AttributeAddress));
    }

    private void SetActiveDisplayPair(DisplayPair displayPair)
    {
        activeDisplayY = displayPair.DisplayY;
        activeDisplayByteX = displayPair.DisplayByteX;
        activeDisplayByte = displayPair.DisplayByte;
        activeAttribute = displayPair.Attribute;
        hasActiveDisplayPair = true;
    }

    private static int CompareDisplayPositions(int firstDisplayY, int firstDisplayByteX, int secondDisplayY, int secondDisplayByteX)
    {
        // Turns a position into a single row-major number. For example, (1, 0) gives 32, which
        // orders after (0, 31), which gives 31.
        var first = (firstDisplayY * DisplayColumns) + firstDisplayByteX;
        var second = (secondDisplayY * DisplayColumns) + secondDisplayByteX;
        return first.CompareTo(second);
    }

    private void ResetDisplayState()
    {
        hasActiveDisplayPair = false;
        activeDisplayY = -1;
        activeDisplayByteX = -1;
        activeDisplayByte = 0;
        activeAttribute = 0;
        ClearPendingFetchedDisplayByte();
        fetchedDisplayPairs.Clear();
    }

    private void ClearPendingFetchedDisplayByte()
    {
        hasPendingFetchedDisplayByte = false;
        pendingFetchedDisplayY = -1;
        pendingFetchedDisplayByteX = -1;
        pendingFetchedDisplayByte = 0;
    }

    internal void Serialize<TWriter>(ref TWriter writer) where TWriter : IBinaryWriter, allows ref struct
    {
        if (fetchedDisplayPairs.Count > MaxFetchedDisplayPairsCount)
        {
            throw new InvalidOperationException($"Cannot serialize more than {MaxFetchedDisplayPairsCount} fetched display pairs.");
        }

        if (pendingBorderChanges.Count > MaxPendingBorderChangeCount)
        {
            throw new InvalidOperationException($"Cannot serialize more than {MaxPendingBorderChangeCount} pending border changes.");
        }

        writer.Write(hasActiveDisplayPair);
        // The -1 sentinels are written as 0xFFFFFFFF. Restore's unchecked cast turns them back
        // into -1.
        writer.Write((uint)activeDisplayY);
        writer.Write((uint)activeDisplayByteX);
        writer.Write(activeDisplayByte);
        writer.Write(activeAttribute);
        writer.Write(hasPendingFetchedDisplayByte);
        writer.Write((uint)pendingFetchedDisplayY);
        writer.Write((uint)pendingFetchedDisplayByteX);
        writer.Write(pendingFetchedDisplayByte);
        writer.Write((uint)fetchedDisplayPairs.Count);
        foreach (var displayPair in fetchedDisplayPairs)
        {
            writer.Write((uint)displayPair.DisplayY);
            writer.Write((uint)displayPair.DisplayByteX);
            writer.Write(displayPair.DisplayByte);
            writer.Write(displayPair.Attribute);
        }

        // Unused pair slots are skipped, so the block size never depends on how many pairs are
        // queued.
        writer.Skip((MaxFetchedDisplayPairsCount - fetchedDisplayPairs.Count) * DisplayPairSerializedSize);
        writer.Write(outputBorderColour);
        writer.Write(acceptingBorderChanges);
        writer.Write((uint)pendingBorderChanges.Count);
        foreach (var borderChange in pendingBorderChanges)
        {
            writer.Write((uint)borderChange.ChunkIndex);
            writer.Write(borderChange.Colour);
        }

        writer.Skip((MaxPendingBorderChangeCount - pendingBorderChanges.Count) * BorderChangeSerializedSize);
    }

    internal void Restore<TReader>(ref TReader reader) where TReader : IBinaryReader, allows ref struct
    {
        hasActiveDisplayPair = reader.ReadBool();
        activeDisplayY = (int)reader.ReadUInt32();
        activeDisplayByteX = (int)reader.ReadUInt32();
        activeDisplayByte = reader.ReadByte();
        activeAttribute = reader.ReadByte();
        hasPendingFetchedDisplayByte = reader.ReadBool();
        pendingFetchedDisplayY = (int)reader.ReadUInt32();
        pendingFetchedDisplayByteX = (int)reader.ReadUInt32();
        pendingFetchedDisplayByte = reader.ReadByte();
        fetchedDisplayPairs.Clear();
        // The checked cast makes a count above int.MaxValue throw before it can wrap to a negative
        // number.
        var fetchedDisplayPairCount = checked((int)reader.ReadUInt32());
        if (fetchedDisplayPairCount > MaxFetchedDisplayPairsCount)
        {
            throw new InvalidOperationException($"Cannot restore {fetchedDisplayPairCount} fetched display pairs.");
        }

        for (var i = 0; i < fetchedDisplayPairCount; i++)
        {
            // Here the casts are inside a checked expression, so a stored position above
            // int.MaxValue throws instead of becoming negative.
            fetchedDisplayPairs.Enqueue(checked(new DisplayPair((int)reader.ReadUInt32(), (int)reader.ReadUInt32(), reader.ReadByte(), reader.ReadByte())));
        }

        // Skips the padding written by Serialize, so the border fields that follow are read from
        // the right offset.
        reader.Skip((MaxFetchedDisplayPairsCount - fetchedDisplayPairCount) * DisplayPairSerializedSize);
        outputBorderColour = reader.ReadEnum<PixelColour>();
        acceptingBorderChanges = reader.ReadBool();
        pendingBorderChanges.Clear();
        var pendingBorderChangeCount = checked((int)reader.ReadUInt32());
        if (pendingBorderChangeCount > MaxPendingBorderChangeCount)
        {
            throw new InvalidOperationException($"Cannot restore {pendingBorderChangeCount} pending border changes.");
        }

        for (var i = 0; i < pendingBorderChangeCount; i++)
        {
            pendingBorderChanges.Add(new BorderChange(checked((int)reader.ReadUInt32()), reader.ReadEnum<PixelColour>()));
        }

        reader.Skip((MaxPendingBorderChangeCount - pendingBorderChangeCount) * BorderChangeSerializedSize);
    }

    /// <summary>
    /// DisplayByte is the pixel bitmap. Attribute is the colour byte fetched for the same line and
    /// byte column.
    /// </summary>
    private readonly record struct DisplayPair(int DisplayY, int DisplayByteX, byte DisplayByte, byte Attribute);

    /// <summary>
    /// ChunkIndex is line * 56 + chunk in the line, so later beam positions always have larger
    /// indices.
    /// </summary>
    private readonly record struct BorderChange(int ChunkIndex, PixelColour Colour);
}
