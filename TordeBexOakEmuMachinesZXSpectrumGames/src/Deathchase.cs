/*
 * Wraps Deathchase on an emulated 48K Spectrum as a step-driven game with discrete actions. Score,
 * high score and lives are ASCII digit strings in emulated memory, read and written through the
 * base class's number-string helpers. Reset jumps to the program's entry point and removes the
 * crash breakpoint. StartEpisode registers a breakpoint on the crash routine, whose callback
 * returns AfterBreakpoint.Stop, and then jumps into the main loop. Result reports Lost while the
 * program counter sits on that routine. KeysToAction and ActionToKeys convert between keyboard
 * bitmasks and DeathchaseAction values.
 */
using System;
using TordeBex.OakEmu.Cpus;
using TordeBex.OakEmu.Machines.ZXSpectrum.Screen;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Games;

public sealed class Deathchase : WebSourceGame<DeathchaseAction>
{
    /// <summary>
    /// Combined actions are bitwise ORs of the single keys, so each action presses every key of its
    /// parts at once.
    /// </summary>
    private static class ActionKeys
    {
        public const Keys None = 0;
        public const Keys Left = Keys.D1;
        public const Keys Right = Keys.D0;
        public const Keys Accelerate = Keys.D9;
        public const Keys AccelerateLeft = Keys.D1 | Keys.D9;
        public const Keys AccelerateRight = Keys.D9 | Keys.D0;
        public const Keys Decelerate = Keys.D8;
        public const Keys DecelerateLeft = Keys.D1 | Keys.D8;
        public const Keys DecelerateRight = Keys.D8 | Keys.D0;
        public const Keys Fire = Keys.Space;
        public const Keys FireLeft = Keys.Space | Keys.D1;
        public const Keys FireRight = Keys.Space | Keys.D0;
        public const Keys FireAccelerate = Keys.D9 | Keys.Space;
        public const Keys FireAccelerateLeft = Keys.D1 | Keys.D9 | Keys.Space;
        public const Keys FireAccelerateRight = Keys.D9 | Keys.D0 | Keys.Space;
        /// <summary>
        /// KeysToAction treats any of these keys as fire, but ActionToKeys only ever presses Space.
        /// </summary>
        public const Keys PossibleFire = Keys.B | Keys.M | Keys.N | Keys.Space | Keys.SymbolShift;
    }

    /// <summary>
    /// Addresses of ASCII digit strings in emulated memory, paired with their lengths in
    /// characters.
    /// </summary>
    private static class Data
    {
        public const ushort Lives = 27015;
        /// <summary>
        /// One digit, so the setter accepts lives from 0 to 9 only, because the value must be below
        /// 10 to the power of the length.
        /// </summary>
        public const ushort LivesLength = 01;
        public const ushort ScoreStart = 27597;
        /// <summary>
        /// Six digits, so scores range from 0 to 999999.
        /// </summary>
        public const ushort ScoreLength = 6;
        public const ushort HighScoreStart = 27606;
        public const ushort HighScoreLength = 6;
    }

    private static class Routines
    {
        public const ushort EntryPoint = 25983;
        public const ushort MainLoop = 26173;
        public const ushort Crash = 26385;
    }

    /// <summary>
    /// Non-null while the crash breakpoint is registered; disposing it is how the setter turns the
    /// stop off.
    /// </summary>
    private IDisposable? stopOnCrash;

    public Deathchase(ScreenType screenType)
        : base(new ZXSpectrumOptions { Type = ZXSpectrumType.ZXSpectrum48k, Screen = screenType })
    {
    }

    public Deathchase()
        : this(ScreenType.Accurate)
    {
    }

    protected override IEnumerable<Uri> GameUrls
    {
        get
        {
            yield return new Uri("https://archive.org/download/zx_Deathchase_1983_Micromega/Deathchase_1983_Micromega.z80");
            yield return new Uri("https://worldofspectrum.net/pub/sinclair/games/d/Deathchase.tap.zip");
        }
    }

    public override string Name => "Deathchase";

    public override int Score
    {
        get => GetNumberString(Data.ScoreStart, Data.ScoreLength);
        set => SetNumberString(Data.ScoreStart, Data.ScoreLength, value);
    }

    [IncludeInDump]
    public int HighScore
    {
        get => GetNumberString(Data.HighScoreStart, Data.HighScoreLength);
        set => SetNumberString(Data.HighScoreStart, Data.HighScoreLength, value);
    }

    [IncludeInDump]
    public int Lives
    {
        get => GetNumberString(Data.Lives, Data.LivesLength);
        set => SetNumberString(Data.Lives, Data.LivesLength, value);
    }

    /// <summary>
    /// Crop of 240 by 144 pixels, starting 8 pixels in from the left and 16 down from the top.
    /// </summary>
    public override ScreenArea PlayArea => new(8, 16, 240, 144);

    public override void Reset()
    {
        // The breakpoint is removed here, so the game can run from its entry point without being
        // held at a crash.
        JumpTo(Routines.EntryPoint);
        StopOnCrash = false;
    }

    public override void StartEpisode()
    {
        // The breakpoint is registered before the jump, so a crash is caught from the first
        // instruction of the main loop onward.
        StopOnCrash = true;
        JumpTo(Routines.MainLoop);
    }

    [IncludeInDump]
    public bool StopOnCrash
    {
        get => stopOnCrash is not null;
        set
        {
            if (value)
            {
                // The ??= makes setting true twice keep one registration instead of adding a
                // second.
                stopOnCrash ??= Spectrum.Cpu.Breakpoints.Register(Routines.Crash, () => AfterBreakpoint.Stop);
            }
            else
            {
                stopOnCrash?.Dispose();
                stopOnCrash = null;
            }
        }
    }

    [IncludeInDump]
    public bool IsAtCrashRoutine => Spectrum.Cpu.Registers.PC == Routines.Crash;

    protected override GameResult Result => IsAtCrashRoutine ? GameResult.Lost : GameResult.None;

    /// <summary>
    /// Decelerate takes priority and drops any fire or accelerate keys, and Left is checked before
    /// Right. For example, D8 with Space gives Decelerate, and D1 with D0 and D9 gives
    /// AccelerateLeft.
    /// </summary>
    public override DeathchaseAction KeysToAction(Keys keys)
    {
        if ((keys & ActionKeys.Decelerate) != 0)
        {
            if ((keys & ActionKeys.Left) != 0)
            {
                return DeathchaseAction.DecelerateLeft;
            }

            return (keys & ActionKeys.Right) != 0 ? DeathchaseAction.DecelerateRight : DeathchaseAction.Decelerate;
        }

        // Fire can come from any of the possible fire keys, not only Space.
        var fire = (keys & ActionKeys.PossibleFire) != 0;
        var accelerate = (keys & ActionKeys.Accelerate) != 0;

        if ((keys & ActionKeys.Left) != 0)
        {
            if (fire)
            {
                return accelerate ? DeathchaseAction.FireAccelerateLeft : DeathchaseAction.FireLeft;
            }

            return accelerate ? DeathchaseAction.AccelerateLeft : DeathchaseAction.Left;
        }

        if ((keys & ActionKeys.Right) != 0)
        {
            if (fire)
            {
                return accelerate ? DeathchaseAction.FireAccelerateRight : DeathchaseAction.FireRight;
            }

            return accelerate ? DeathchaseAction.AccelerateRight : DeathchaseAction.Right;
        }

        if (fire)
        {
            return accelerate ? DeathchaseAction.FireAccelerate : DeathchaseAction.Fire;
        }

        return accelerate ? DeathchaseAction.Accelerate : DeathchaseAction.None;
    }

    /// <summary>
    /// Undoes KeysToAction for the canonical key sets: KeysToAction(ActionToKeys(a)) returns a for
    /// every listed action. A value outside the enum throws ArgumentException.
    /// </summary>
    public override Keys ActionToKeys(DeathchaseAction action)
    {
        return action switch
        {
            DeathchaseAction.None => ActionKeys.None,
            DeathchaseAction.Left => ActionKeys.Left,
            DeathchaseAction.Right => ActionKeys.Right,
            DeathchaseAction.Accelerate => ActionKeys.Accelerate,
            DeathchaseAction.AccelerateLeft => ActionKeys.AccelerateLeft,
            DeathchaseAction.AccelerateRight => ActionKeys.AccelerateRight,
            DeathchaseAction.Decelerate => ActionKeys.Decelerate,
            DeathchaseAction.DecelerateLeft => ActionKeys.DecelerateLeft,
            DeathchaseAction.DecelerateRight => ActionKeys.DecelerateRight,
            DeathchaseAction.Fire => ActionKeys.Fire,
            DeathchaseAction.FireLeft => ActionKeys.FireLeft,
            DeathchaseAction.FireRight => ActionKeys.FireRight,
            DeathchaseAction.FireAccelerate => ActionKeys.FireAccelerate,
            DeathchaseAction.FireAccelerateLeft => ActionKeys.FireAccelerateLeft,
            DeathchaseAction.FireAccelerateRight => ActionKeys.FireAccelerateRight,
            _ => throw new ArgumentException($"Invalid action {action}.", nameof(action))
        };
    }
}
