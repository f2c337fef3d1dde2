using TordeBex.OakEmu.Machines.ZXSpectrum.Storage.Tapes;
using TordeBex.OakIO.ZXSpectrum;
using TordeBex.OakIO.ZXSpectrum.Tape.Pzx;
using TordeBex.OakIO.ZXSpectrum.Tape.Tzx;
using Xunit;
using PauseBlock = TordeBex.OakIO.ZXSpectrum.Tape.Tzx.PauseBlock;
using PulseSequenceBlock = TordeBex.OakIO.ZXSpectrum.Tape.Tzx.PulseSequenceBlock;
using PzxPulseSequenceBlock = TordeBex.OakIO.ZXSpectrum.Tape.Pzx.PulseSequenceBlock;

namespace TordeBex.Oak.Tests.IO;

public class TzxPzxTests
{
    /// <summary>
    /// Low byte first, as TZX and PZX store their words: Word(1000) gives E8h, 03h.
    /// </summary>
    private static byte[] Word(int value) => [(byte)value, (byte)(value >> 8)];

    /// <summary>
    /// Low byte first over four bytes: DoubleWord(12) gives 0Ch, 0, 0, 0.
    /// </summary>
    private static byte[] DoubleWord(uint value) => [(byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24)];

    /// <summary>
    /// The signature and its 1Ah marker come first, then version 1.20. After that comes one block
    /// of each timing kind, each as an id byte followed by its fields.
    /// </summary>
    internal static byte[] Tzx() =>
    [
        .. "ZXTape!\x1A"u8, 1, 20,
        // Standard speed data: 1 ms pause, 2 bytes.
        0x10, .. Word(1), .. Word(2), 0xFF, 0x80,
        // Turbo: pilot 1000, syncs 300 and 400, bits 200 and 500, 3 pilot pulses, 4 bits used, no pause, 1 byte.
        0x11, .. Word(1000), .. Word(300), .. Word(400), .. Word(200), .. Word(500), .. Word(3), 4, .. Word(0), 1, 0, 0, 0xA0,
        // Pure tone: 2 pulses of 600.
        0x12, .. Word(600), .. Word(2),
        // Pulse sequence: 100, 200, 300.
        0x13, 3, .. Word(100), .. Word(200), .. Word(300),
        // Pure data: bits 250 and 450, 2 bits used, 2 ms pause, 1 byte.
        0x14, .. Word(250), .. Word(450), 2, .. Word(2), 1, 0, 0, 0x40,
        // Loop twice over pulses 700 and 800.
        0x24, .. Word(2), 0x13, 2, .. Word(700), .. Word(800), 0x25,
        // 3 ms pause.
        0x20, .. Word(3)
    ];

    /// <summary>
    /// Each block is a four-letter tag, a 32-bit body length and the body. In PULS, a word with bit
    /// 15 set is a repeat count for the next duration. A duration word with bit 15 set holds the
    /// top 15 bits of a 31-bit value: 8001h then 1170h gives 10000h + 1170h = 70000.
    /// </summary>
    internal static byte[] Pzx() =>
    [
        .. "PZXT"u8, .. DoubleWord(2), 1, 0,
        // Pulses: 3 x 500, then 1 x 70000 (a 31-bit duration), then 300.
        .. "PULS"u8, .. DoubleWord(12), .. Word(0x8003), .. Word(500), .. Word(0x8001), .. Word(0x8001), .. Word(70000 & 0xFFFF), .. Word(300),
        // Data: 10 bits from a high level, tail 900, zero bit 2 x 400, one bit 1 x 1200.
        .. "DATA"u8, .. DoubleWord(16), .. DoubleWord(0x8000_000A), .. Word(900), 2, 1, .. Word(400), .. Word(400), .. Word(1200), 0xA5, 0x80,
        // Pause of 5000 T-states at the low level.
        .. "PAUS"u8, .. DoubleWord(4), .. DoubleWord(5000)
    ];

    [Fact]
    public void Tzx_blocks_play_at_the_timings_they_give()
    {
        TzxFile tzx = Assert.IsType<TzxFile>(ZXSpectrumFileFormat.Load("tape.tzx", new MemoryStream(Tzx())));

        Assert.Equal([typeof(StandardSpeedDataBlock), typeof(TurboSpeedDataBlock), typeof(PureToneBlock), typeof(PulseSequenceBlock), typeof(PureDataBlock),
                      typeof(LoopStartBlock), typeof(PulseSequenceBlock), typeof(LoopEndBlock), typeof(PauseBlock)],
                     tzx.Blocks.Select(b => b.GetType()));
        TurboSpeedDataHeader turbo = ((TurboSpeedDataBlock)tzx.Blocks[1]).Header;
        Assert.Equal((1000, 300, 400, 200, 500, 3, 4), (turbo.TStatesInPilotPulse, turbo.TStatesInSyncFirstPulse, turbo.TStatesInSyncSecondPulse, turbo.TStatesInZeroBitPulse, turbo.TStatesInOneBitPulse, turbo.PulsesInPilotTone, turbo.UsedBitsInLastByte));

        // The standard block's flag FFh selects the 3223-pulse data pilot. Pauses are given in
        // milliseconds at 3500 T-states each, so 1, 2 and 3 ms become 3500, 7000 and 10500. The
        // loop plays its two pulses twice.
        TapeSignal expected = new TapeSignal().Pulses([.. Enumerable.Repeat(2168, 3223), 667, 735], false).Bits([0xFF, 0x80], 855, 1710).Pause(3500, false)
                                              .Pulses([1000, 1000, 1000, 300, 400], false).Bits([0xA0], 200, 500, 4, true)
                                              .Pulses([600, 600])
                                              .Pulses([100, 200, 300])
                                              .Bits([0x40], 250, 450, 2, true).Pause(7000, false)
                                              .Pulses([700, 800, 700, 800])
                                              .Pause(10500);
        Assert.Equal(expected.Edges(), TapeSignal.Played(Tape.Create(tzx)));
    }

    [Fact]
    public void Pzx_blocks_play_at_the_timings_they_give()
    {
        PzxFile pzx = Assert.IsType<PzxFile>(ZXSpectrumFileFormat.Load("tape.pzx", new MemoryStream(Pzx())));

        Assert.Equal([typeof(PzxHeaderBlock), typeof(PzxPulseSequenceBlock), typeof(DataBlock), typeof(TordeBex.OakIO.ZXSpectrum.Tape.Pzx.PauseBlock)], pzx.Blocks.Select(b => b.GetType()));
        // Pulse is (count, duration), so the three pulse words for 70000 read back as a single
        // pulse.
        Assert.Equal([new Pulse(3, 500), new Pulse(1, 70000), new Pulse(1, 300)], ((PzxPulseSequenceBlock)pzx.Blocks[1]).Pulses);

        TapeSignal expected = new TapeSignal().Pulses([500, 500, 500, 70000, 300], false)
                                              .Pulses([1200, 400, 400, 1200, 400, 400, 400, 400, 1200, 400, 400, 1200, 1200, 400, 400, 900], true)
                                              .Pause(5000, false);
        Assert.Equal(expected.Edges(), TapeSignal.Played(Tape.Create(pzx)));
    }
}
