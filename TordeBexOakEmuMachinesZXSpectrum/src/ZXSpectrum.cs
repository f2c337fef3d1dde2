/*
 * Base Spectrum machine that owns the CPU, memory, screen, beeper, keyboard, tape player and
 * options; Create picks the concrete emulator from the options. On top of the subclasses'
 * ExecuteFrame it offers frame-running helpers, automatic tape loading that types LOAD "" into the
 * ROM using breakpoints, file and snapshot loading, and Z80 snapshot export. Serialization writes
 * the options, CPU, memory, the output flag, the screen (only while output is on) and then the
 * subclass's machine state. Restore and BinaryDeserialize read the same order. The computed size
 * is cached until the output flag changes or a restore runs.
 */
using TordeBex.OakEmu.Cpus;
using TordeBex.OakEmu.Machines.ZXSpectrum.Audio;
using TordeBex.OakEmu.Machines.ZXSpectrum.Cpu;
using TordeBex.OakEmu.Machines.ZXSpectrum.Screen;
using TordeBex.OakEmu.Machines.ZXSpectrum.Storage;
using TordeBex.OakEmu.Serialization;
using TordeBex.OakIO;
using TordeBex.OakIO.ZXSpectrum;
using TordeBex.OakIO.ZXSpectrum.Snapshot;
using TordeBex.OakIO.ZXSpectrum.Snapshot.Z80;
using TordeBex.OakIO.ZXSpectrum.Tape;
using System;

namespace TordeBex.OakEmu.Machines.ZXSpectrum;

public abstract class ZXSpectrum : IBinaryRestorable, IBinaryDeserializable<ZXSpectrum>
{
    public const uint TStatesPerFrame = 69_888;

    public const decimal FrameRate = 50.08M; // 1 / 0.01997 = 50.075 FPS.
    public const decimal TStatesPerSecond = TStatesPerFrame * FrameRate; // 3,499,991.04 T-states / sec.

    private bool disableOutput;
    /// <summary>
    /// A value of -1 means no size has been computed yet; it is reset whenever disableOutput
    /// changes, because that decides whether screen state is serialized.
    /// </summary>
    private int serializedSize = -1;

    /// <summary>
    /// When loadRom is false, no ROM is read into memory here.
    /// </summary>
    private protected ZXSpectrum(ZXSpectrumOptions options, Z80 cpu, Memory memory, bool loadRom)
    {
        Options = options;
        Cpu = cpu;
        Screen = ZXSpectrumScreen.Create(options.Screen);
        Memory = memory;
        // With sound off, a NullBeeper takes the place of the audio beeper.
        Beeper = options.EnableSound ? new AudioBeeper() : new NullBeeper();
        TapePlayer = new TapePlayer(this);

        if (loadRom)
        {
            LoadRom();
        }
    }

    public abstract EmulatorType Type { get; }

    public abstract ExecutionResult ExecuteFrame();

    public abstract ExecutionResult Run(ulong minimumTStates);

    /// <summary>
    /// An unknown emulator type throws NotSupportedException.
    /// </summary>
    public static ZXSpectrum Create(ZXSpectrumOptions options) =>
        options.Emulator switch
        {
            EmulatorType.Basic => new Basic.BasicZXSpectrum(options),
            EmulatorType.Accurate => new Accurate.AccurateZXSpectrum(options),
            EmulatorType.Fast => new Fast.FastZXSpectrum(options),
            _ => throw new NotSupportedException($"The {nameof(EmulatorType)} {options.Emulator} is not supported.")
        };

    public static ZXSpectrum Create48k(
        EmulatorType emulator = EmulatorType.Fast,
        ScreenType screen = ScreenType.Accurate,
        bool enableSound = false) =>
        Create(
            new ZXSpectrumOptions
            {
                Type = ZXSpectrumType.ZXSpectrum48k,
                Emulator = emulator,
                Screen = screen,
                EnableSound = enableSound
            });

    public Z80 Cpu { get; }

    public ZXSpectrumOptions Options { get; }

    public TapePlayer TapePlayer { get; }
    
    public Keyboard Keyboard { get; } = new();

    public ZXSpectrumScreen Screen { get; }

    public Memory Memory { get; }

    public Beeper Beeper { get; }

    /// <summary>
    /// Turning output off throws if the machine cannot do so. Turning it back on repaints the
    /// screen from memory, because the screen was not kept up to date while output was off.
    /// </summary>
    public bool DisableOutput
    {
        get => disableOutput;
        set
        {
            if (value && !CanDisableOutput)
            {
                throw new InvalidOperationException("Output cannot be disabled on " + GetType().Name + ".");
            }

            if (value == disableOutput)
            {
                return;
            }

            disableOutput = value;
            serializedSize = -1;
            if (!value)
            {
                Screen.Initialize(this);
            }
        }
    }

    protected virtual bool CanDisableOutput => true;

    /// <summary>
    /// Output is switched on so the screen produces images. The returned handle disposes the audio
    /// subscription, then the video subscription, then stops the recorder and disposes it if it is
    /// IDisposable.
    /// </summary>
    public IDisposable Record(IVideoWithSoundRecorder recorder)
    {
        DisableOutput = false;
        recorder.Start((ushort)Screen.Width, (ushort)Screen.Height, FrameRate, Beeper.SampleRate);
        var videoSubscription = Screen.SubscribeToUpdates((IReadOnlyPixelImage image) => recorder.WriteImage(new ReadOnlyPixelImageView((PixelImage)image)));
        var audioSubscription = Beeper.SubscribeToUpdates(recorder.WriteSample);
        return new Disposable(() =>
        {
            audioSubscription.Dispose();
            videoSubscription.Dispose();
            recorder.Stop();
            (recorder as IDisposable)?.Dispose();
        });
    }

    /// <summary>
    /// 6,912 bytes from 0x4000: the 6,144-byte bitmap followed by the 768 attribute bytes.
    /// </summary>
    public ReadOnlySpan<byte> ScreenMemory => Memory.AsSpan(0x4000, 6_912);

    /// <summary>
    /// The lookup gives the bitmap byte and bit mask for this display pixel, plus its attribute
    /// byte. A set bit picks ink and a clear bit picks paper, with flash passed through.
    /// </summary>
    internal virtual PixelColour GetDisplayPixelColour(int displayX, int displayY, bool flash)
    {
        var screenAddress = ScreenAddressLookup.UnsafeGet(displayX, displayY);
        var pixel = Memory.ReadByte(screenAddress.PixelAddress) & screenAddress.PixelMask;
        var attribute = Memory.ReadByte(screenAddress.AttributeAddress);
        return ScreenAttribute.GetPixelColour(attribute, pixel != 0, flash);
    }

    /// <summary>
    /// Memory is cleared before the ROM is reloaded, so RAM starts at zero and the ROM image is
    /// fresh.
    /// </summary>
    public virtual void Reset()
    {
        TapePlayer.Stop();
        Beeper.Reset();

        Memory.Clear();
        Screen.Clear(PixelColour.Black);
        LoadRom();
    }

    /// <summary>
    /// Resets the machine and waits for the ROM's main loop. It then types LOAD "" one key at a
    /// time, holding each key until the ROM reaches that key's handling address and releasing it
    /// before the next. Finally it presses Enter and releases it once the ROM returns from key
    /// handling.
    /// </summary>
    public void StartLoadingTape()
    {
        void RunUntilAddressReachedForTapeLoading(ushort address, string operation)
        {
            // If the PC already sits on the address, the first hit is let through, so the wait is
            // for the next arrival and not an instant stop.
            var ignoreStop = Cpu.Registers.PC == address;
            // The using removes the breakpoint on return and on the exception alike.
            using var _ = Cpu.Breakpoints.Register(
                address,
                () =>
                {
                    if (ignoreStop)
                    {
                        ignoreStop = false;
                        return AfterBreakpoint.Execute;
                    }

                    return AfterBreakpoint.Stop;
                });

            // At most 200 frames, about 4 seconds of machine time at 50.08 frames per second,
            // before it gives up and throws.
            for (var attempt = 0; attempt < 200; attempt++)
            {
                if (ExecuteFrame() == ExecutionResult.BreakpointStop)
                {
                    return;
                }
            }

            throw new InvalidOperationException($"Failed to reach ROM address 0x{address:X4} while {operation} during tape loading.");
        }

        void WaitForNoKey()
        {
            Keyboard.Pressed = Keys.None;
            RunUntilAddressReachedForTapeLoading(Rom.WAIT_KEY1_JR_At_End, "waiting for key release");
        }

        void PressKeyAndWaitForRelease(Keys key, ushort address, string operation)
        {
            Keyboard.Pressed = key;
            RunUntilAddressReachedForTapeLoading(address, operation);
            WaitForNoKey();
        }

        Reset();
        RunUntilAddressReachedForTapeLoading(Rom.MAIN_1, "waiting for the main execution loop");
        PressKeyAndWaitForRelease(Keys.Enter, Rom.ED_KEYS_Return, "clearing the copyright message");
        PressKeyAndWaitForRelease(Keys.J, Rom.ADD_CH_1_Return, "entering LOAD");
        PressKeyAndWaitForRelease(Keys.QuotationMark, Rom.ADD_CH_1_Return, "entering the opening quote");
        PressKeyAndWaitForRelease(Keys.QuotationMark, Rom.ADD_CH_1_Return, "entering the closing quote");
        // The final Enter skips WaitForNoKey, so the key is released by hand once LOAD "" has been
        // entered.
        Keyboard.Pressed = Keys.Enter;
        RunUntilAddressReachedForTapeLoading(Rom.ED_KEYS_Return, "executing LOAD \"\"");
        Keyboard.Pressed = Keys.None;
    }

    public void RunUntilAddressReached(ushort address)
    {
        // As in tape loading, a start already at the address is ignored once; unlike it, this has
        // no frame limit and also returns on any result other than Completed.
        var ignoreStop = Cpu.Registers.PC == address;
        using var _ = Cpu.Breakpoints.Register(
            address,
            () =>
            {
                if (ignoreStop)
                {
                    ignoreStop = false;
                    return AfterBreakpoint.Execute;
                }

                return AfterBreakpoint.Stop;
            });
        do { } while (ExecuteFrame() == ExecutionResult.Completed);
    }

    /// <summary>
    /// A copy, so later writes to memory do not change the returned array.
    /// </summary>
    public byte[] CopyScreenMemory() => ScreenMemory.ToArray();

    public void Load(string path) => Load(ZXSpectrumFileFormat.Load(path));

    /// <summary>
    /// Snapshots go through the overload that resets the machine and sets registers. Other files
    /// are written over memory with no reset, and the screen is then repainted.
    /// </summary>
    public void Load(IOFile file)
    {
        if (file is ZXSpectrumSnapshotFile snapshot)
        {
            Load(snapshot);
            return;
        }

        file.LoadInto(Memory.AsSpan());
        Screen.Initialize(this);
    }

    /// <summary>
    /// Returns the first result that is not Completed. A frame count of zero or less returns
    /// Completed without running.
    /// </summary>
    public ExecutionResult ExecuteFrames(int frames)
    {
        for (var frame = 0; frame < frames; frame++)
        {
            var result = ExecuteFrame();
            if (result != ExecutionResult.Completed)
            {
                return result;
            }
        }

        return ExecutionResult.Completed;
    }

    private void LoadRom()
    {
        // The ROM comes from an embedded resource named after the machine type next to this class;
        // if none exists, the type is treated as unsupported.
        using var rom = typeof(ZXSpectrum).Assembly.GetManifestResourceStream(typeof(ZXSpectrum), $"Roms.{Options.Type}.rom")
                        ?? throw new NotSupportedException(
                            $"The {nameof(ZXSpectrumType)} {Options.Type} is not supported.");
        // The ROM is placed at address 0.
        Memory.Load(0, rom);
    }

    /// <summary>
    /// The dump holds a copy, so running the machine further leaves it unchanged.
    /// </summary>
    public Dump Dump(Exception? exception = null) => new(Copy(), exception);

    public ZXSpectrum Copy() => BinarySerializer.Copy(this);

    /// <summary>
    /// By default the base machine adds no state of its own.
    /// </summary>
    protected virtual bool TryGetBinarySerializedMachineStateSize(out int size)
    {
        size = 0;
        return true;
    }

    /// <summary>
    /// The cached value is returned when present. The size is reported only if every part can
    /// report its own.
    /// </summary>
    bool IBinarySerializable.TryGetSerializedSize(out int size)
    {
        if (serializedSize >= 0)
        {
            size = serializedSize;
            return true;
        }

        if (!((IBinarySerializable)Options).TryGetSerializedSize(out var optionsSize) ||
            !((IBinarySerializable)Cpu).TryGetSerializedSize(out var cpuSize) ||
            !((IBinarySerializable)Memory).TryGetSerializedSize(out var memorySize) ||
            !((IBinarySerializable)Screen).TryGetSerializedSize(out var screenSize) ||
            !TryGetBinarySerializedMachineStateSize(out var machineStateSize))
        {
            size = 0;
            return false;
        }

        // The 1 is the disableOutput flag. The screen size counts only while output is on,
        // matching what Serialize writes.
        size = serializedSize = optionsSize
            + cpuSize
            + memorySize
            + machineStateSize
            + 1
            + (disableOutput ? 0 : screenSize);
        return true;
    }

    /// <summary>
    /// This order must match Restore and BinaryDeserialize exactly.
    /// </summary>
    private void Serialize<TWriter>(ref TWriter writer) where TWriter : IBinaryWriter, allows ref struct
    {
        Options.Serialize(ref writer);
        Cpu.Serialize(ref writer);
        Memory.Serialize(ref writer);
        writer.Write(disableOutput);
        if (!disableOutput)
        {
            Screen.Serialize(ref writer);
        }
        BinarySerializeMachineState(ref writer);
    }

    void IBinarySerializable.BinarySerialize<TWriter>(ref TWriter writer) => Serialize(ref writer);

    private void Restore<TReader>(ref TReader reader) where TReader : IBinaryReader, allows ref struct
    {
        Options.Restore(ref reader);
        if (Options.Emulator != Type)
        {
            throw new InvalidOperationException($"Cannot restore {Options.Emulator} data to a {Type} instance.");
        }
        Cpu.Restore(ref reader);
        Memory.Restore(ref reader);
        disableOutput = reader.ReadBool();
        // Clears the cached size, since the restored output flag may differ.
        serializedSize = -1;
        if (!disableOutput)
        {
            Screen.Restore(ref reader);
        }
        BinaryRestoreMachineState(ref reader);
    }

    void IBinaryRestorable.BinaryRestore<TReader>(ref TReader reader) => Restore(ref reader);

    /// <summary>
    /// The machine is built through Create from the stored options, so its emulator type always
    /// matches. The remaining parts are then read in the order Serialize wrote them.
    /// </summary>
    static ZXSpectrum IBinaryDeserializable<ZXSpectrum>.BinaryDeserialize<TReader>(ref TReader reader)
    {
        var options = BinarySerializer.Deserialize<ZXSpectrumOptions, TReader>(ref reader);
        var spectrum = Create(options);
        spectrum.Cpu.Restore(ref reader);
        spectrum.Memory.Restore(ref reader);
        spectrum.disableOutput = reader.ReadBool();
        if (!spectrum.disableOutput)
        {
            spectrum.Screen.Restore(ref reader);
        }
        spectrum.BinaryRestoreMachineState(ref reader);
        return spectrum;
    }

    protected virtual void BinarySerializeMachineState<TWriter>(ref TWriter writer) where TWriter : IBinaryWriter, allows ref struct
    {
    }

    protected virtual void BinaryRestoreMachineState<TReader>(ref TReader reader) where TReader : IBinaryReader, allows ref struct
    {
    }

    #region Snapshot Serialization

    public void Load(ZXSpectrumSnapshotFile snapshot)
    {
        // Resetting first stops the tape and gives fresh memory and ROM before the snapshot
        // overwrites memory.
        Reset();

        snapshot.LoadInto(Memory.AsSpan());
        RestoreRegisterSnapshot(snapshot.Registers);
        if (snapshot is Z80File z80File)
        {
            // Only Z80 files carry interrupt flags, mode and border here; other formats keep the
            // values left by the reset.
            RestoreInterruptState(z80File.Header);
            Screen.Border = (Colour)z80File.Header.BorderColour;
        }

        Screen.Initialize(this);
    }

    private void RestoreRegisterSnapshot(RegisterSnapshot registers)
    {
        Cpu.Registers.AF = registers.AF;
        Cpu.Registers.BC = registers.BC;
        Cpu.Registers.DE = registers.DE;
        Cpu.Registers.HL = registers.HL;
        Cpu.Registers.IX = registers.IX;
        Cpu.Registers.IY = registers.IY;
        Cpu.Registers.PC = registers.PC;
        Cpu.Registers.SP = registers.SP;
        Cpu.Registers.I = (byte)(registers.IR >> 8);
        Cpu.Registers.R = (byte)(registers.IR & 0xFF);
        Cpu.Registers.Shadow.AF = registers.Shadow.AF;
        Cpu.Registers.Shadow.BC = registers.Shadow.BC;
        Cpu.Registers.Shadow.DE = registers.Shadow.DE;
        Cpu.Registers.Shadow.HL = registers.Shadow.HL;
    }

    private void RestoreInterruptState(Z80V1Header header)
    {
        Cpu.Interrupts.IFF1 = header.IFF1;
        Cpu.Interrupts.IFF2 = header.IFF2;
        Cpu.Interrupts.IM = header.InterruptMode;
    }

    private void SetInterruptState(Z80V1Header header)
    {
        header.IFF1 = Cpu.Interrupts.IFF1;
        header.IFF2 = Cpu.Interrupts.IFF2;
        header.InterruptMode = Cpu.Interrupts.IM;
    }

    /// <summary>
    /// Exports the 48K memory as a compressed version 1 file. The border, registers and interrupt
    /// state are copied into its header.
    /// </summary>
    public Z80V1File GetZ80SnapshotV1()
    {
        var snapshot = Z80V1File.Create48k(Memory.AsSpan(), compress: true);
        snapshot.Header.BorderColour = (byte)Screen.Border;
        SetRegisterSnapshot(snapshot.Header.Registers);
        SetInterruptState(snapshot.Header);
        return snapshot;
    }

    public Z80V2File GetZ80SnapshotV2()
    {
        var snapshot = Z80V2File.Create48k(Memory.AsSpan(), compress: true);
        snapshot.Header.BorderColour = (byte)Screen.Border;
        SetRegisterSnapshot(snapshot.Header.Registers);
        SetInterruptState(snapshot.Header);
        return snapshot;
    }

    private void SetRegisterSnapshot(RegisterSnapshot registers)
    {
        registers.AF = Cpu.Registers.AF;
        registers.BC = Cpu.Registers.BC;
        registers.DE = Cpu.Registers.DE;
        registers.HL = Cpu.Registers.HL;
        registers.IX = Cpu.Registers.IX;
        registers.IY = Cpu.Registers.IY;
        registers.PC = Cpu.Registers.PC;
        registers.SP = Cpu.Registers.SP;
        // This reverses the split in RestoreRegisterSnapshot: I = 0x3F and R = 0x05 give 0x3F05.
        registers.IR = (ushort)((Cpu.Registers.I << 8) | Cpu.Registers.R);
        registers.Shadow.AF = Cpu.Registers.Shadow.AF;
        registers.Shadow.BC = Cpu.Registers.Shadow.BC;
        registers.Shadow.DE = Cpu.Registers.Shadow.DE;
        registers.Shadow.HL = Cpu.Registers.Shadow.HL;
    }

    #endregion
}
