/*
 * Runs Manic Miner on a 48K Spectrum as a game environment. It reads and writes game state at
 * fixed memory addresses, jumps the CPU to known code addresses to reset and start play, and maps
 * actions to and from key sets. StartEpisode arms breakpoints on the death and cavern-complete
 * routines, so a run halts there and Result can read the outcome from the program counter. Reset
 * disarms them again.
 */
using TordeBex.OakEmu.Cpus;
using TordeBex.OakEmu.Cpus.Z80;
using TordeBex.OakEmu.Machines.ZXSpectrum.Screen;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Games;

public sealed class ManicMiner : WebSourceGame<ManicMinerAction>
{
    /// <summary>
    /// A non-null handle means the breakpoint is armed, and disposing the handle removes it.
    /// </summary>
    private IDisposable? stopOnDeath;
    private IDisposable? stopOnCompletedCavern;

    /// <summary>
    /// ActionToKeys sends the specific keys. The Possible sets are wider, so KeysToAction accepts
    /// any of several keys for the same move.
    /// </summary>
    private static class ActionKeys
    {
        public const Keys None = 0L;
        public const Keys MoveLeft = Keys.O;
        public const Keys MoveRight = Keys.P;
        public const Keys JumpLeft = Keys.Space | Keys.O;
        public const Keys JumpRight = Keys.Space | Keys.P;
        public const Keys JumpUp = Keys.Space;

        public const Keys PossibleLeft = Keys.O | Keys.Q | Keys.E | Keys.T | Keys.U;
        public const Keys PossibleRight = Keys.P | Keys.W | Keys.R | Keys.Y | Keys.I;
        public const Keys PossibleJump = Keys.Space | Keys.SymbolShift;
    }

    private static class Data
    {
        public const ushort KempstonJoystickIndicator = 0x8459;

        public const ushort CavernNumber = 0x8407;
        public const ushort Lives = 0x8457;

        public const ushort ScoreStart = 0x8425;
        public const ushort ScoreLength = 10;

        public const ushort HighScoreStart = 0x841F;
        public const ushort HighScoreLength = 6;

        public const ushort CavernName = 0x8000;
        public const ushort CavernNameLength = 32;

        public const ushort AirSupply = 0x80BC;
        public const ushort Clock = 0x80BD;
    }

    private static class Routines
    {
        /// <summary>
        /// These are code addresses used as JumpTo targets, run-until points and breakpoints.
        /// </summary>
        public const ushort Start = 0x8400;

        public const ushort AfterReset = 0x862F;

        public const ushort StartGame = 0x8684;

        public const ushort MainLoop = 0x870E;

        public const ushort Death = 0x88FF;

        public const ushort CompletedCavern = 0x9028;
    }

    /// <summary>
    /// The base class tries these in this order, first for a cached copy and then for a download.
    /// </summary>
    protected override IEnumerable<Uri> GameUrls
    {
        get
        {
            yield return new Uri("https://archive.org/download/zx_Manic_Miner_1983_Bug_Byte_Software/Manic_Miner_1983_Bug_Byte_Software.z80");
            yield return new Uri("https://worldofspectrum.net/pub/sinclair/games/m/ManicMiner.tap.zip");
        }
    }

    public override ScreenArea PlayArea { get; } = new(8, 0, 240, 120);

    public ManicMiner(ScreenType screenType) : base(new ZXSpectrumOptions { Type = ZXSpectrumType.ZXSpectrum48k, Screen = screenType})
    {
    }

    public ManicMiner() : this(ScreenType.Fast)
    {
    }

    public override string Name => "Manic Miner";

    public override void Reset()
    {
        JumpTo(Routines.Start);

        // Need to disable both breakpoints, as otherwise they never get removed.
        StopOnDeath = false;
        StopOnCompletedCavern = false;

        // Running from start runs to within a few steps of the menu screen.
        Spectrum.RunUntilAddressReached(Routines.AfterReset);
    }

    public override void StartEpisode() => StartEpisode(cavern: 0);

    public void StartEpisode(int cavern)
    {
        // Both breakpoints are armed before running, so later runs halt at death or cavern
        // completion.
        StopOnDeath = true;
        StopOnCompletedCavern = true;
        KempstonJoystickEnabled = false;

        // Running to StartGame skips to *very* close to the game loop. Need to run a couple more steps.
        StartGame(cavern);
        Spectrum.RunUntilAddressReached(Routines.MainLoop);

        // The above didn't seem to update the scratch, for some reason. Running another couple of times fixes it?
        Spectrum.RunUntilAddressReached(Routines.MainLoop);
    }

    /// <summary>
    /// The program counter sits on one of these routine addresses when an armed breakpoint has
    /// stopped the run. Death is checked first.
    /// </summary>
    protected override GameResult Result => IsAtDeathRoutine ? GameResult.Lost : IsAtCompletedCavernRoutine ? GameResult.Won : GameResult.None;

    /// <summary>
    /// Example: a win taking the score from 100 to 300 with AirSupply 223 returns 200 + 223 = 423.
    /// A loss or an ordinary step returns just the change.
    /// </summary>
    protected override int GetScoreForStep(GameResult result, int scoreBefore, int scoreAfter)
    {
        var scoreDelta = scoreAfter - scoreBefore;
        return result switch
        {
            GameResult.Won => scoreDelta + AirSupply,
            _ => scoreDelta
        };
    }
    
    /// <summary>
    /// Left keys are tested before right, so a set holding both O and P gives MoveLeft. Any jump
    /// key turns the move into its jump form, and a jump key alone gives JumpUp.
    /// </summary>
    public override ManicMinerAction KeysToAction(Keys keys)
    {
        var jump = (keys & ActionKeys.PossibleJump) != 0;
        if ((keys & ActionKeys.PossibleLeft) != 0)
        {
            return jump ? ManicMinerAction.JumpLeft : ManicMinerAction.MoveLeft;
        }
        if ((keys & ActionKeys.PossibleRight) != 0)
        {
            return jump ? ManicMinerAction.JumpRight : ManicMinerAction.MoveRight;
        }

        return jump ? ManicMinerAction.JumpUp : ManicMinerAction.None;
    }

    /// <summary>
    /// Each action gets one fixed key set, and KeysToAction maps that set back to the same action.
    /// Values outside the named members throw.
    /// </summary>
    public override Keys ActionToKeys(ManicMinerAction action)
    {
        return action switch
        {
            ManicMinerAction.None => ActionKeys.None,
            ManicMinerAction.MoveLeft => ActionKeys.MoveLeft,
            ManicMinerAction.MoveRight => ActionKeys.MoveRight,
            ManicMinerAction.JumpLeft => ActionKeys.JumpLeft,
            ManicMinerAction.JumpRight => ActionKeys.JumpRight,
            ManicMinerAction.JumpUp => ActionKeys.JumpUp,
            _ => throw new ArgumentException($"Invalid action {action}.", nameof(action))
        };
    }

    /// <summary>
    /// Cavern and lives are written before jumping to the game-start routine. Lives is reset to 2
    /// on every call.
    /// </summary>
    public void StartGame(int cavern = 0)
    {
        Cavern = cavern;
        Lives = 2;
        JumpTo(Routines.StartGame);
    }

    [IncludeInDump]
    public bool KempstonJoystickEnabled
    {
        get => GetFlag(Data.KempstonJoystickIndicator);
        set => SetFlag(Data.KempstonJoystickIndicator, value); // 255 -> Yes, 0 -> No
    }

    [IncludeInDump]
    public int Cavern
    {
        get => Spectrum.Memory[Data.CavernNumber];
        set => SetByte(Data.CavernNumber, value, 19);
    }
    
    [IncludeInDump]
    public int Lives
    {
        get => Spectrum.Memory[Data.Lives];
        set => SetByte(Data.Lives, value, 16);
    }

    public override int Score
    {
        // The score is held in game memory as a 10-character number string.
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
    public int AirSupply
    {
        get
        {
            // Example: an air byte of 63 and a clock byte of 248 give 27 and 7, so 27 * 8 + 7 =
            // 223. As the clock falls to 8, its part drops to 0, so each air unit spans clock
            // parts 7 to 0.
            var air = Spectrum.Memory[Data.AirSupply] - 36;
            var clock = Spectrum.Memory[Data.Clock] / 32;
            return air * 8 + clock; // Clock decrements from 248 (256-8) to 8 inclusive, then AirSupply decrements, resetting the clock.
        }
    }

    [IncludeInDump]
    public string CavernName => GetString(Data.CavernName, Data.CavernNameLength).Trim();

    [IncludeInDump]
    public bool StopOnDeath
    {
        // Setting true twice keeps the first registration. Setting false disposes the handle and
        // clears it, so the breakpoint can be armed again.
        get => stopOnDeath != null;
        set
        {
            if (value)
            {
                // The callback returns Stop, so a run halts with the program counter at the death
                // routine.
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

    [IncludeInDump]
    public bool StopOnCompletedCavern
    {
        get => stopOnCompletedCavern != null;
        set
        {
            if (value)
            {
                // This uses the same arm and disarm pattern as StopOnDeath, for the
                // cavern-complete routine.
                stopOnCompletedCavern ??= Spectrum.Cpu.Breakpoints.Register(Routines.CompletedCavern, () => AfterBreakpoint.Stop);
            }
            else
            {
                stopOnCompletedCavern?.Dispose();
                stopOnCompletedCavern = null;
            }
        }
    }

    [IncludeInDump]
    public bool IsAtCompletedCavernRoutine => Spectrum.Cpu.Registers.PC == Routines.CompletedCavern;
}
