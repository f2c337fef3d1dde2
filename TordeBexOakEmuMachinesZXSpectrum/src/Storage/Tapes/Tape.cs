/*
 * Turns PZX, TAP and TZX tape images into one flat list of tape states (sound, data, pause, loop
 * and finished states) and plays that list back by T-state count. Create dispatches on the file
 * type, and each format's blocks map to zero or more states through the CreateStates overloads;
 * TZX loops are gathered into a single LoopState. The constructor makes sure the list ends in a
 * FinishedState. Start resets Position and starts the first state, and Advance then walks forward,
 * handing leftover T-states from state to state. WriteWav drives Start and Advance itself to
 * render one 8-bit mono sample per fixed T-state step.
 */
using TordeBex.OakIO.ZXSpectrum.Tape.Pzx;
using TordeBex.OakIO.ZXSpectrum.Tape.Tap;
using TordeBex.OakIO.ZXSpectrum.Tape.Tzx;
using TordeBex.OakEmu.Machines.ZXSpectrum.Storage.Tapes.Sounds;
using TordeBex.OakEmu.Machines.ZXSpectrum.Storage.Tapes.States;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PauseBlock = TordeBex.OakIO.ZXSpectrum.Tape.Pzx.PauseBlock;
using Pulse = TordeBex.OakEmu.Machines.ZXSpectrum.Storage.Tapes.Sounds.Pulse;
using PulseSequenceBlock = TordeBex.OakIO.ZXSpectrum.Tape.Pzx.PulseSequenceBlock;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Storage.Tapes;

public sealed class Tape
{
    /// <summary>
    /// Dispatches by runtime type to the typed overloads. Any other IOFile type throws
    /// NotSupportedException, naming its file extension.
    /// </summary>
    public static Tape Create(OakIO.IOFile tape)
    {
        return tape switch
               {
                   PzxFile pzx => Create(pzx),
                   TapFile tap => Create(tap),
                   TzxFile tzx => Create(tzx),
                   _           => throw new NotSupportedException($"{tape.Format.FileExtension} files are not supported.")
               };
    }

    public static Tape Create(PzxFile pzx) => new(CreateStates(pzx));

    /// <summary>
    /// Blocks become states in file order and are concatenated. Browse point, header and stop
    /// blocks add no state, so playback runs straight on to the next block. Any other unlisted
    /// block type throws.
    /// </summary>
    private static IEnumerable<TapeState> CreateStates(PzxFile pzx) => pzx.Blocks.SelectMany<PzxBlock, TapeState>(block => block switch
                                                                                                                            {
                                                                                                                                DataBlock dataBlock => CreateStates(dataBlock),
                                                                                                                                PauseBlock pauseBlock => CreateStates(pauseBlock),
                                                                                                                                PulseSequenceBlock pulseSequenceBlock => CreateStates(pulseSequenceBlock),
                                                                                                                                BrowsePointBlock => [],
                                                                                                                                PzxHeaderBlock => [],
                                                                                                                                StopBlock => [],
                                                                                                                                _ => throw new NotSupportedException($"The PZX block type {block.Header.Type} is not supported.")
                                                                                                                            });

    private static IEnumerable<TapeState> CreateStates(PauseBlock block)
    {
        // The header's duration is narrowed to int and passed together with the initial pulse
        // level.
        yield return new PauseState((int)block.Header.Duration, block.Header.InitialPulseLevel);
    }

    private static IEnumerable<TapeState> CreateStates(PulseSequenceBlock block)
    {
        // A pulse entry with Count 1 becomes a single Pulse; otherwise the pulse is wrapped with
        // its count. For example, Count 3 with Duration 2168 gives AlternatingSound(3,
        // Pulse(2168)).
        IEnumerable<Sound> sounds = block.Pulses.Select(p =>
                                                        {
                                                            Sound pulse = new Pulse((int)p.Duration);
                                                            return p.Count == 1 ? pulse : new AlternatingSound(p.Count, pulse);
                                                        });
        yield return new SoundState(new SoundSequence(sounds), false);
    }

    private static IEnumerable<TapeState> CreateStates(DataBlock block)
    {
        Sound zeroBitSound = Sound.PulseSequence(block.ZeroBitPulseSequence);
        Sound oneBitSound = Sound.PulseSequence(block.OneBitPulseSequence);
        // A header value of 0 is replaced by 8 before it reaches DataState, so 3 stays 3 but 0
        // becomes 8.
        uint extraBits = block.Header.ExtraBits > 0 ? block.Header.ExtraBits : 8;

        // The data stream is copied into an array, and the tail length is narrowed to int.
        yield return new DataState(block.DataStream.ToArray(), zeroBitSound, oneBitSound, (int)block.Header.Tail, (int)extraBits, block.Header.InitialPulseLevel);
    }

    public static Tape Create(TapFile tap) => new(CreateStates(tap));

    /// <summary>
    /// Each TAP block expands to its own states, kept in block order.
    /// </summary>
    private static IEnumerable<TapeState> CreateStates(TapFile tap) => tap.Blocks.SelectMany(CreateStates);

    /// <summary>
    /// Each TAP block becomes its header and its data. Each part gets its own standard pilot tone
    /// and sync, and a one-second pause follows each (its edge ends the part's last pulse).
    /// </summary>
    private static IEnumerable<TapeState> CreateStates(TapBlock block)
    {
        yield return new SoundState(Sound.StandardHeaderPureToneAndSync(), false);
        yield return new DataState(block.Header.Data);
        yield return PauseState.OneSecond();

        yield return new SoundState(Sound.StandardDataPureToneAndSync(), false);
        yield return new DataState(block.Data);

        yield return PauseState.OneSecond();
    }

    public static Tape Create(TzxFile tzx) => new(CreateStates(tzx));

    /// <summary>
    /// While loopStartBlock is non-null, states from the blocks in between are collected into
    /// loopStates instead of being yielded. At the loop end they come out as one LoopState. A
    /// second start inside a loop throws, and so does an end without a start.
    /// </summary>
    private static IEnumerable<TapeState> CreateStates(TzxFile tzx)
    {
        TordeBex.OakIO.ZXSpectrum.Tape.Tzx.LoopStartBlock? loopStartBlock = null;
        List<TapeState>? loopStates = null;
        foreach (TzxBlock block in tzx.Blocks)
        {
            switch (block)
            {
                case TordeBex.OakIO.ZXSpectrum.Tape.Tzx.LoopStartBlock loopStart:
                    if (loopStartBlock is not null)
                    {
                        throw new InvalidOperationException("Loop start block found when already in loop.");
                    }

                    loopStartBlock = loopStart;
                    // A fresh list per loop start means a LoopState that was already yielded keeps
                    // its own list, and later loops never add to it.
                    loopStates = [];
                    break;
                case TordeBex.OakIO.ZXSpectrum.Tape.Tzx.LoopEndBlock:
                    if (loopStartBlock is null)
                    {
                        throw new InvalidOperationException("Loop end block found when not in loop.");
                    }

                    // loopStates is non-null here because it is always assigned together with
                    // loopStartBlock.
                    yield return new LoopState(loopStartBlock.Header.NumberOfRepetitions, loopStates!);

                    // Clearing the marker lets a later loop start, and it sends following states
                    // straight to the output again.
                    loopStartBlock = null;
                    break;
                default:
                    foreach (TapeState state in CreateStates(block))
                    {
                        if (loopStartBlock is not null)
                        {
                            loopStates!.Add(state);
                        }
                        else
                        {
                            yield return state;
                        }
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Archive info, group start and end, and text description blocks are informational and add no
    /// states. Any block type not listed throws.
    /// </summary>
    private static IEnumerable<TapeState> CreateStates(TzxBlock block) => block switch
                                                                          {
                                                                              ArchiveInfoBlock => [],
                                                                              GroupEndBlock => [],
                                                                              GroupStartBlock => [],
                                                                              TordeBex.OakIO.ZXSpectrum.Tape.Tzx.PauseBlock pauseBlock => CreateStates(pauseBlock),
                                                                              TordeBex.OakIO.ZXSpectrum.Tape.Tzx.PulseSequenceBlock pulseSequenceBlock => CreateStates(pulseSequenceBlock),
                                                                              PureDataBlock pureDataBlock => CreateStates(pureDataBlock),
                                                                              PureToneBlock pureToneBlock => CreateStates(pureToneBlock),
                                                                              StandardSpeedDataBlock standardSpeedBlock => CreateStates(standardSpeedBlock),
                                                                              StopTheTapeIf48KBlock stopBlock => CreateStates(stopBlock),
                                                                              TurboSpeedDataBlock turboSpeedBlock => CreateStates(turboSpeedBlock),
                                                                              TextDescriptionBlock => [],
                                                                              _ => throw new NotSupportedException($"The TZX block type {block.Header.Type} is not supported.")
                                                                          };

    private static IEnumerable<TapeState> CreateStates(TordeBex.OakIO.ZXSpectrum.Tape.Tzx.PauseBlock block)
    {
        // A positive pause becomes a PauseState. A zero pause becomes a FinishedState, which ends
        // playback at this point.
        if (block.Header.PauseMs > 0)
        {
            yield return new PauseState(block.Header.Pause);
        }
        else
        {
            yield return new FinishedState();
        }
    }

    private static IEnumerable<TapeState> CreateStates(TordeBex.OakIO.ZXSpectrum.Tape.Tzx.PulseSequenceBlock block) => [ new SoundState(Sound.PulseSequence(block.Pulses)) ];

    private static IEnumerable<TapeState> CreateStates(PureDataBlock block)
    {
        // The zero and one bits each use a bit sound built from the header's pulse length. The
        // tail is 0, and the used bits of the last byte come from the header.
        yield return new DataState(block.Data,
                                   Sound.Bit(block.Header.TStatesInZeroBitPulse),
                                   Sound.Bit(block.Header.TStatesInOneBitPulse),
                                   0,
                                   (int)block.Header.UsedBitsInLastByte,
                                   true);

        // A zero pause adds no state, so the next block's states follow immediately.
        if (block.Header.PauseAfterBlockMs > 0)
        {
            yield return new PauseState(TimeSpan.FromMilliseconds(block.Header.PauseAfterBlockMs), false);
        }
    }

    private static IEnumerable<TapeState> CreateStates(PureToneBlock block)
    {
        yield return new SoundState(Sound.PureTone(block.Header.NumberOfPulses, block.Header.LengthOfPulse));
    }

    private static IEnumerable<TapeState> CreateStates(StandardSpeedDataBlock block)
    {
        // The first byte picks the pilot tone: values below 128 (for example 0x00) get the header
        // tone, and 128 or more (for example 0xFF) get the data tone. Data must hold at least one
        // byte, or the indexing throws.
        yield return new SoundState(block.Data[0] < 128 ? Sound.StandardHeaderPureToneAndSync() : Sound.StandardDataPureToneAndSync(), false);
        yield return new DataState(block.Data);

        if (block.Header.PauseAfterBlockMs > 0)
        {
            yield return new PauseState(TimeSpan.FromMilliseconds(block.Header.PauseAfterBlockMs), false);
        }
    }

    private static IEnumerable<TapeState> CreateStates(StopTheTapeIf48KBlock block)
    {
        // A FinishedState is added unconditionally; no machine model is checked here.
        yield return new FinishedState();
    }

    private static IEnumerable<TapeState> CreateStates(TurboSpeedDataBlock block)
    {
        // Pilot pulse count, pilot length and both sync pulse lengths all come from the header
        // rather than from the standard timings.
        yield return new SoundState(Sound.PureToneAndSync(block.Header.PulsesInPilotTone, block.Header.TStatesInPilotPulse, block.Header.TStatesInSyncFirstPulse, block.Header.TStatesInSyncSecondPulse), false);
        yield return new DataState(block.Data,
                                   Sound.Bit(block.Header.TStatesInZeroBitPulse),
                                   Sound.Bit(block.Header.TStatesInOneBitPulse),
                                   0,
                                   (int)block.Header.UsedBitsInLastByte,
                                   true);

        if (block.Header.PauseAfterBlockMs > 0)
        {
            yield return new PauseState(TimeSpan.FromMilliseconds(block.Header.PauseAfterBlockMs), false);
        }
    }

    /// <summary>
    /// The canonical PCM header length, reserved up front and written last.
    /// </summary>
    private const int WavHeaderSize = 44;
    /// <summary>
    /// 8-bit WAV samples are unsigned. The high and low levels sit 64 either side of the midpoint
    /// 128.
    /// </summary>
    private const byte WavHighSignal = 192;
    private const byte WavLowSignal = 64;

    private Tape(IEnumerable<TapeState> states)
    {
        List<TapeState> statesList = states.ToList();
        // A list that already ends in a FinishedState is not extended. An empty input becomes a
        // single FinishedState, so there is always a terminal state for WriteWavSound to stop on.
        if (statesList.Count == 0 || statesList[^1] is not FinishedState)
        {
            statesList.Add(new FinishedState());
        }

        States = statesList;
    }

    internal IReadOnlyList<TapeState> States { get; }

    /// <summary>
    /// Index into States of the playing state. Start resets it and Advance moves it forward.
    /// </summary>
    internal int Position { get; private set; }

    internal TapeState CurrentState => States[Position];

    internal TextWriter? DebugLog
    {
        get => CurrentState.DebugLog;
        // Setting the log assigns it to every state, so logging follows playback from state to
        // state; the getter reads the current state's log.
        set
        {
            foreach (TapeState state in States)
            {
                state.DebugLog = value;
            }
        }
    }

    public void Start()
    {
        Position = 0;
        // The first state is started with no predecessor. Later states receive the state before
        // them from Advance.
        States[Position].Start(null);
    }

    /// <summary>
    /// Consumes tStates across as many states as needed and returns the signal level at the end. A
    /// state that has ended hands its leftover T-states (none when it ended exactly) to the next
    /// state.
    /// </summary>
    public bool Advance(int tStates)
    {
        TapeState state = States[Position];
        int remaining = state.Advance(tStates);
        // Only a state that is still running with nothing left over ends the call here.
        if (remaining == 0 && !state.HasEnded)
        {
            return state.Signal;
        }

        // Move to the next state, start it from the one that just ended, and spend the remainder
        // there. For example, with 100 T-states left in a state, Advance(150) ends that state,
        // returns 50, and the next state is advanced by 50. If the state ended exactly, Advance(0)
        // reads the new state's signal.
        Position++;
        States[Position].Start(state);

        return Advance(remaining);
    }

    public void WriteWav(Stream stream, uint frequencyHz = 44_100)
    {
        // The header needs the sound length, which is known only after the samples are written. So
        // a non-seekable stream is filled through a MemoryStream and copied afterwards.
        if (stream.CanSeek)
        {
            WriteWavToSeekableStream(stream, frequencyHz);
        }
        else
        {
            using MemoryStream memoryStream = new();

            WriteWavToSeekableStream(memoryStream, frequencyHz);

            memoryStream.Position = 0;

            memoryStream.CopyTo(stream);
        }
    }

    private void WriteWavToSeekableStream(Stream stream, uint frequencyHz)
    {
        long startPosition = stream.Position;
        // The seek is relative to the current position, so the WAV can follow data already in the
        // stream.
        stream.Seek(WavHeaderSize, SeekOrigin.Current);

        long startOfSoundPosition = stream.Position;

        WriteWavSound(stream, frequencyHz);

        long lengthOfSoundPosition = stream.Position - startOfSoundPosition;

        stream.Position = startPosition;
        // The header is written back over the reserved bytes. The length is narrowed to int
        // because RIFF sizes are 32-bit fields.
        WriteWavHeader(stream, frequencyHz, (int)lengthOfSoundPosition);
    }

    private static void WriteWavHeader(Stream stream, uint frequencyHz, int length)
    {
        using BinaryWriter writer = new(stream, System.Text.Encoding.ASCII, true);
        writer.Write("RIFF"u8);
        // The RIFF size excludes its own 8-byte ID and size field. For example, 1000 sample bytes
        // give 1036.
        writer.Write(length + WavHeaderSize - 8);
        writer.Write("WAVEfmt "u8);
        // fmt chunk size 16, then format 1 (PCM) and 1 channel.
        writer.Write(16);
        writer.Write((ushort)1);
        writer.Write((ushort)1);
        writer.Write(frequencyHz);
        // The byte rate equals the sample rate because each sample is one byte, and block align is
        // 1.
        writer.Write(frequencyHz);
        writer.Write((ushort)1);
        writer.Write((ushort)8);
        writer.Write("data"u8);
        // The data chunk size is the byte count of the samples written.
        writer.Write(length);
    }

    private void WriteWavSound(Stream stream, uint frequencyHz)
    {
        // Rounded T-states per sample. At 44,100 Hz, 3,499,991.04 / 44,100 ≈ 79.37, which rounds
        // to 79.
        int tStatesPerSample = (int)Math.Round(3_499_991.04 / frequencyHz);

        // Restarting always renders from the beginning, and it leaves Position at the end of the
        // tape afterwards.
        Start();
        while (CurrentState is not FinishedState)
        {
            // Each step writes one byte: the high level when Advance returns true, otherwise the
            // low level.
            byte signal = Advance(tStatesPerSample) ? WavHighSignal : WavLowSignal;
            stream.WriteByte(signal);
        }
    }
}
