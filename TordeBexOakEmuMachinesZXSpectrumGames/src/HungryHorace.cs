/*
 * Wraps Hungry Horace, loaded from an embedded resource, as a step-driven game. Score and high
 * score are 16-bit words in emulated memory, lives is one byte, and sound uses a byte holding 31
 * for on and 7 for off. Reset removes the death breakpoint, jumps to the entry point and runs
 * until the title-screen loop. StartEpisode registers a breakpoint on the death routine, whose
 * callback returns AfterBreakpoint.Stop, jumps to the game-start routine and runs until the main
 * loop has been reached twice. Result reports Lost while the program counter is at the death
 * routine.
 */
using System;
using TordeBex.OakEmu.Cpus;
using TordeBex.OakEmu.Machines.ZXSpectrum.Screen;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Games;

public sealed class HungryHorace : EmbeddedResourceGame<HungryHoraceAction>
{
    /// <summary>
    /// KeysToAction also accepts the digit alternatives in the Possible sets, but ActionToKeys only
    /// presses the letter keys.
    /// </summary>
    private static class ActionKeys
    {
        public const Keys None = 0L;
        public const Keys Left = Keys.I;
        public const Keys Right = Keys.P;
        public const Keys Up = Keys.Q;
        public const Keys Down = Keys.Z;
        public const Keys PossibleLeft = Keys.I | Keys.D1;
        public const Keys PossibleRight = Keys.P | Keys.D2;
        public const Keys PossibleUp = Keys.Q | Keys.D4;
        public const Keys PossibleDown = Keys.Z | Keys.D3;
    }

    private static class Data
    {
        public const ushort Lives = 31864;
        public const ushort Score = 31859;
        public const ushort HighScore = 31861;
        public const ushort SoundEnabled = 31849;
    }

    private static class Routines
    {
        public const ushort EntryPoint = 24576;
        public const ushort TitleScreenLoop = 24710;
        public const ushort StartGame = 24770;
        public const ushort MainLoop = 25129;
        public const ushort Death = 26426;
    }

    private IDisposable? stopOnDeath;

    public HungryHorace(ScreenType screenType)
        : base(new ZXSpectrumOptions { Type = ZXSpectrumType.ZXSpectrum48k, Screen = screenType })
    {
    }

    public HungryHorace()
        : this(ScreenType.Accurate)
    {
    }

    public override string Name => "Hungry Horace";

    /// <summary>
    /// Skips the top character row and spans 22 character rows: y from 8, height 176.
    /// </summary>
    public override ScreenArea PlayArea => new(0, 8, ZXSpectrumScreen.DisplayWidth, 22 * 8);

    public override int Score
    {
        get => Spectrum.Memory.GetWord(Data.Score);
        // Narrowing to ushort keeps the low 16 bits, so 65536 would store 0.
        set => Spectrum.Memory.SetWord(Data.Score, (ushort)value);
    }

    [IncludeInDump]
    public int HighScore
    {
        get => Spectrum.Memory.GetWord(Data.HighScore);
        set => Spectrum.Memory.SetWord(Data.HighScore, (ushort)value);
    }

    [IncludeInDump]
    public int Lives
    {
        get => Spectrum.Memory[Data.Lives];
        // Lives must be from 0 to 9, or SetByte throws.
        set => SetByte(Data.Lives, value, 9);
    }

    [IncludeInDump]
    public bool SoundEnabled
    {
        // Any byte other than 31, not just 7, reads as disabled.
        get => Spectrum.Memory[Data.SoundEnabled] == 31;
        set => Spectrum.Memory[Data.SoundEnabled] = value ? (byte)31 : (byte)7;
    }

    [IncludeInDump]
    public bool StopOnDeath
    {
        // Non-null while the death breakpoint is registered; disposing it is how the setter turns
        // the stop off.
        get => stopOnDeath is not null;
        set
        {
            if (value)
            {
                // The ??= keeps a single registration when the property is set true more than
                // once.
                stopOnDeath ??= Spectrum.Cpu.Breakpoints.Register(Routines.Death, () => AfterBreakpoint.Stop);
            }
            else
            {
                stopOnDeath?.Dispose();
                stopOnDeath = null;
            }
        }
    }

    [IncludeInDump]
    public bool IsAtDeathRoutine => Spectrum.Cpu.Registers.PC == Routines.Death;

    public override void Reset()
    {
        // The breakpoint is removed before running to the title loop, so that run is not held at
        // the death routine.
        StopOnDeath = false;
        JumpTo(Routines.EntryPoint);
        Spectrum.RunUntilAddressReached(Routines.TitleScreenLoop);
    }

    public override void StartEpisode()
    {
        StopOnDeath = true;

        JumpTo(Routines.StartGame);
        Spectrum.RunUntilAddressReached(Routines.MainLoop);
        // This second run-until call starts with the program counter already at the main loop.
        Spectrum.RunUntilAddressReached(Routines.MainLoop);
    }

    protected override GameResult Result => IsAtDeathRoutine ? GameResult.Lost : GameResult.None;

    public override HungryHoraceAction KeysToAction(Keys keys)
    {
        if ((keys & ActionKeys.PossibleLeft) != 0)
        {
            return HungryHoraceAction.Left;
        }

        if ((keys & ActionKeys.PossibleRight) != 0)
        {
            return HungryHoraceAction.Right;
        }

        if ((keys & ActionKeys.PossibleUp) != 0)
        {
            return HungryHoraceAction.Up;
        }

        if ((keys & ActionKeys.PossibleDown) != 0)
        {
            return HungryHoraceAction.Down;
        }

        return HungryHoraceAction.None;
    }

    /// <summary>
    /// Every listed action maps to a single key, and a value outside the enum throws
    /// ArgumentException.
    /// </summary>
    public override Keys ActionToKeys(HungryHoraceAction action)
    {
        return action switch
        {
            HungryHoraceAction.None => ActionKeys.None,
            HungryHoraceAction.Left => ActionKeys.Left,
            HungryHoraceAction.Right => ActionKeys.Right,
            HungryHoraceAction.Up => ActionKeys.Up,
            HungryHoraceAction.Down => ActionKeys.Down,
            _ => throw new ArgumentException($"Invalid action {action}.", nameof(action))
        };
    }
}
