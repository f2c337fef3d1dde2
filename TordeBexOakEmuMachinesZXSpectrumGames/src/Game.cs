/*
 * Base for Spectrum games that are driven one step at a time with discrete actions.
 * InitializeAsync must run first: it loads the image supplied by the subclass into the emulator
 * and then calls Reset, after which StartEpisode begins a run. The non-generic Game works with int
 * action indices, and Game<TAction> maps those indices onto an int-backed enum by reinterpreting
 * the bits. ExecuteStep presses the action's keys, runs FramesPerStep frames and rewards the
 * change in score. The memory helpers read and write flags, bytes and ASCII digit strings, and
 * saved state holds the emulator followed by FramesPerStep.
 */
using TordeBex.OakEmu.Serialization;
using TordeBex.OakEmu.Machines.ZXSpectrum.Screen;
using System.Security.Cryptography;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Games;

public abstract partial class Game : IHasSerializableState
{
    /// <summary>
    /// Number of emulated frames per ExecuteStep; a value of 0 or below runs no frames.
    /// </summary>
    public int FramesPerStep { get; set; } = 1;

    /// <summary>
    /// Game&lt;TAction&gt; passes the number of values in its enum as actionCount.
    /// </summary>
    private protected Game(ZXSpectrumOptions options, int actionCount)
    {
        ActionCount = actionCount;
        Spectrum = ZXSpectrum.Create(options);
    }

    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        // Loading comes before Reset, because Reset jumps to addresses inside the loaded program.
        var game = await LoadGameAsync(cancellationToken).ConfigureAwait(false);
        Spectrum.Load(game);
        Reset();
    }

    protected abstract Task<OakIO.IOFile> LoadGameAsync(CancellationToken cancellationToken);

    public ZXSpectrum Spectrum { get; }

    public abstract string Name { get; }

    [IncludeInDump] public abstract int Score { get; set; }

    public virtual ScreenArea PlayArea => ScreenArea.Full;

    public abstract void Reset();

    public abstract void StartEpisode();

    public void ExecuteFrame() => Spectrum.ExecuteFrame();

    public abstract StepResult ExecuteStep(int actionIndex);

    protected abstract GameResult Result { get; }

    public int ActionCount { get; }

    /// <summary>
    /// The getter is derived from the keys currently held, so it reports whatever action those keys
    /// map to. The setter replaces the whole set of pressed keys.
    /// </summary>
    public int ActionIndex
    {
        get => KeysToActionIndex(Spectrum.Keyboard.Pressed);

        set => Spectrum.Keyboard.Pressed = ActionIndexToKeys(value);
    }

    /// <summary>
    /// The upper bound is exclusive, so the result falls between 0 and ActionCount - 1. Indices are
    /// used as the enum's int values, so this picks a valid action only when those values run from
    /// 0 to ActionCount - 1.
    /// </summary>
    public int GetRandomActionIndex() => RandomNumberGenerator.GetInt32(0, ActionCount);

    public abstract int KeysToActionIndex(Keys keys);

    public abstract Keys ActionIndexToKeys(int actionIndex);

    /// <summary>
    /// Crops the current emulator screen to the subclass's PlayArea.
    /// </summary>
    public PixelImage GetPlayAreaScreenshot() => Spectrum.Screen.Crop(PlayArea);

    /// <summary>
    /// The dump holds a copy, so stepping the game afterwards does not change it.
    /// </summary>
    public GameDump Dump(Exception? exception = null) => new(Copy(), exception);

    /// <summary>
    /// Needs a public ScreenType constructor on the subclass. Only emulator state is copied, so
    /// FramesPerStep and active breakpoints revert to defaults in the copy.
    /// </summary>
    public Game Copy()
    {
        var copy = (Game)Activator.CreateInstance(GetType(), Spectrum.Options.Screen)!;
        BinarySerializer.Copy(Spectrum, copy.Spectrum);

        return copy;
    }

    protected void JumpTo(ushort address) => Spectrum.Cpu.Registers.PC = address;

    /// <summary>
    /// Only a byte of exactly 1 reads as true; any other nonzero value reads as false.
    /// </summary>
    protected bool GetFlag(ushort address) => Spectrum.Memory[address] == 1;

    protected void SetFlag(ushort address, bool flag) => Spectrum.Memory[address] = flag ? (byte)1 : (byte)0;

    /// <summary>
    /// Range is checked before narrowing to a byte, so out-of-range values throw rather than wrap.
    /// </summary>
    protected void SetByte(ushort address, int value, int maximumInclusive)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(value);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(value, maximumInclusive);

        Spectrum.Memory[address] = (byte)value;
    }

    protected void SetByte(ushort address, int value) => SetByte(address, value, byte.MaxValue);

    /// <summary>
    /// Decodes the bytes as ASCII and parses them with the invariant culture. For example, "000120"
    /// returns 120; non-digit content makes int.Parse throw.
    /// </summary>
    protected int GetNumberString(ushort address, ushort stringLength)
    {
        return int.Parse(GetString(address, stringLength), System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Zero-pads to the full width. For example, length 6 and value 120 write "000120", while
    /// 1000000 throws because it is at least 10 to the power of 6.
    /// </summary>
    protected void SetNumberString(ushort address, ushort stringLength, int value)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(value);
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(value, Math.Pow(10, stringLength));

        var valueString = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        valueString = valueString.PadLeft(stringLength, '0');
        SetString(address, valueString);
    }

    protected string GetString(ushort address, ushort length) => System.Text.Encoding.ASCII.GetString(Spectrum.Memory.AsSpan(address, length));

    protected void SetString(ushort address, string value)
    {
        // Rejects strings whose end would pass the 16-bit address space; each character is then
        // truncated to a single byte.
        ArgumentOutOfRangeException.ThrowIfGreaterThan(address + value.Length, ushort.MaxValue, nameof(value));

        for (var i = 0; i < value.Length; i++)
        {
            Spectrum.Memory[address + i] = (byte)value[i];
        }
    }

    /// <summary>
    /// Write order must match LoadState: first the emulator, then FramesPerStep.
    /// </summary>
    void IHasSerializableState.SaveState(BinaryWriter writer)
    {
        BinarySerializer.Serialize(Spectrum, writer.BaseStream);
        writer.Write(FramesPerStep);
    }

    void IHasSerializableState.LoadState(BinaryReader reader)
    {
        BinarySerializer.Restore(Spectrum, reader.BaseStream);
        FramesPerStep = reader.ReadInt32();
    }
}

/// <summary>
/// Binds action indices to an enum. The constructor requires an int underlying type, so the
/// Unsafe.As casts below reinterpret values of the same size.
/// </summary>
public abstract class Game<TAction> : Game
    where TAction : struct, Enum
{
    private protected Game(ZXSpectrumOptions options)
        : base(options, Enum.GetValues<TAction>().Length)
    {
        if (Enum.GetUnderlyingType(typeof(TAction)) != typeof(int))
        {
            throw new ArgumentException($"'{typeof(TAction)}' must have an int underlying type.", nameof(TAction));
        }

        Actions = Enum.GetValues<TAction>();
    }

    public IReadOnlyList<TAction> Actions { get; }

    /// <summary>
    /// Reward is the score after the frames minus the score before. For example, going from 100 to
    /// 150 gives 50, and a step with no score change gives 0.
    /// </summary>
    public override StepResult ExecuteStep(int actionIndex)
    {
        var scoreBefore = Score;

        ActionIndex = actionIndex;
        for (var i = 0; i < FramesPerStep; i++)
        {
            Spectrum.ExecuteFrame();
        }

        var result = Result;
        var reward = GetScoreForStep(result, scoreBefore, Score);

        return new StepResult(Result, reward);
    }

    /// <summary>
    /// Receives the result, so an override can shape the reward on a loss; the default ignores it.
    /// </summary>
    protected virtual int GetScoreForStep(GameResult result, int scoreBefore, int scoreAfter) => scoreAfter - scoreBefore;

    public StepResult ExecuteStep(TAction action) => ExecuteStep(ActionToActionIndex(action));

    public TAction GetRandomAction() => ActionIndexToAction(GetRandomActionIndex());

    public sealed override int KeysToActionIndex(Keys keys) => ActionToActionIndex(KeysToAction(keys));
    public sealed override Keys ActionIndexToKeys(int actionIndex) => ActionToKeys(ActionIndexToAction(actionIndex));

    public abstract TAction KeysToAction(Keys keys);

    public abstract Keys ActionToKeys(TAction action);

    public TAction Action
    {
        get => ActionIndexToAction(ActionIndex);

        set => ActionIndex = ActionToActionIndex(value);
    }

    /// <summary>
    /// Reinterprets the int's bits as the enum without any check, so an index with no matching enum
    /// value yields an unnamed enum value.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static TAction ActionIndexToAction(int actionIndex) => System.Runtime.CompilerServices.Unsafe.As<int, TAction>(ref actionIndex);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static int ActionToActionIndex(TAction action) => System.Runtime.CompilerServices.Unsafe.As<TAction, int>(ref action);

    /// <summary>
    /// Reads Action and Score live from emulator memory and the keyboard.
    /// </summary>
    public override string ToString() => $"{Name} - Action: {Action} Score: {Score}";
}
