using TordeBex.Oak.Stubs.Games;
using TordeBex.OakEmu;
using TordeBex.OakEmu.Machines.ZXSpectrum;
using TordeBex.OakEmu.Machines.ZXSpectrum.Games;
using TordeBex.OakEmu.Machines.ZXSpectrum.Screen;
using Xunit;

namespace TordeBex.Oak.Tests.Games;

/// <summary>The three games played on their stand-in images (stubs/games), through the classes' own breakpoints.</summary>
public class GameTests
{
    private static async Task<T> Start<T>() where T : Game, new()
    {
        // Both images are cached on every call, whatever T is.
        StandInImage.PutInCache(ManicMinerImage.FileName, ManicMinerImage.Build());
        StandInImage.PutInCache(DeathchaseImage.FileName, DeathchaseImage.Build());
        var game = new T();
        await game.InitializeAsync();
        game.StartEpisode();
        return game;
    }

    [Fact]
    public async Task ManicMinerScoresStepsAndJumpsWinsAtTheExitAndLosesAtTheWall()
    {
        var game = await Start<ManicMiner>();
        Assert.Equal((0, 2, 0, "Stand-in cavern"), (game.Score, game.Lives, game.Cavern, game.CavernName));

        Assert.Equal(new StepResult(GameResult.None, 10), game.ExecuteStep(ManicMinerAction.MoveRight));
        Assert.Equal(new StepResult(GameResult.None, 11), game.ExecuteStep(ManicMinerAction.JumpRight));
        // The Fast screen shows the frame before: the miner's column 1 painted green at row 8 (y 64), column 2 not yet.
        var playArea = game.GetPlayAreaScreenshot();
        Assert.Equal((240, 120, PixelColour.Green, PixelColour.Black), (playArea.Width, playArea.Height, playArea[0, 64], playArea[8, 64]));
        Assert.Equal(new StepResult(GameResult.None, 1), game.ExecuteStep(ManicMinerAction.JumpUp));
        for (var step = 0; step < 5; step++)
        {
            Assert.Equal(new StepResult(GameResult.None, 10), game.ExecuteStep(ManicMinerAction.MoveRight));
        }
        var won = game.ExecuteStep(ManicMinerAction.MoveRight);
        // The winning reward is the step's 10 plus the remaining air supply, which is not added to
        // the score: 10 + 11 + 1 + 5 × 10 + 10 = 82.
        Assert.Equal((GameResult.Won, 10 + game.AirSupply, 82), (won.Result, won.Reward, game.Score));

        game.Action = ManicMinerAction.None; // Else the held key walks the miner on while StartEpisode runs.
        game.StartEpisode();
        // After a fresh episode, stepping left meets the wall: the step is Lost with no reward,
        // and the game stands at its death routine.
        Assert.Equal(new StepResult(GameResult.Lost, 0), game.ExecuteStep(ManicMinerAction.MoveLeft));
        Assert.True(game.IsAtDeathRoutine);
    }

    [Fact]
    public async Task HungryHoraceScoresEachFlowerAndTheBellAndLosesToTheGuard()
    {
        var game = await Start<HungryHorace>();
        Assert.Equal((0, 3, true), (game.Score, game.Lives, game.SoundEnabled));

        Assert.Equal(new StepResult(GameResult.None, 1), game.ExecuteStep(HungryHoraceAction.Left));
        Assert.Equal(new StepResult(GameResult.None, 10), game.ExecuteStep(HungryHoraceAction.Right));
        Assert.Equal(new StepResult(GameResult.None, 100), game.ExecuteStep(HungryHoraceAction.Up));
        Assert.Equal(new StepResult(GameResult.None, 0), game.ExecuteStep(HungryHoraceAction.None));
        Assert.Equal(new StepResult(GameResult.Lost, 0), game.ExecuteStep(HungryHoraceAction.Down));
        // The rewards 1, 10 and 100 add up to the score 111, and lives still read 3 right after
        // the loss to the guard.
        Assert.Equal((111, 3), (game.Score, game.Lives));
    }

    [Fact]
    public void HungryHoracesPlayAreaIsCharacterRows1To22()
    {
        var playArea = new HungryHorace().GetPlayAreaScreenshot();
        // 176 is 22 character rows of 8 pixels across the full 256-pixel width; this screenshot
        // needs no Start.
        Assert.Equal((256, 176), (playArea.Width, playArea.Height));
    }

    [Fact]
    public async Task DeathchaseScoresHitsAndSpeedAndLosesAtTheTrees()
    {
        var game = await Start<Deathchase>();
        Assert.Equal((0, 3), (game.Score, game.Lives));

        Assert.Equal(new StepResult(GameResult.None, 100), game.ExecuteStep(DeathchaseAction.Fire));
        Assert.Equal(new StepResult(GameResult.None, 110), game.ExecuteStep(DeathchaseAction.FireAccelerateRight));
        Assert.Equal(new StepResult(GameResult.None, 0), game.ExecuteStep(DeathchaseAction.Decelerate));
        // A Lost step can still carry a reward, here 10, earned in that same step.
        Assert.Equal(new StepResult(GameResult.Lost, 10), game.ExecuteStep(DeathchaseAction.AccelerateLeft));
        Assert.True(game.IsAtCrashRoutine);
    }

    /// <summary>The classes write the fields in the form the programs count in (ASCII digits, words, bytes).</summary>
    [Fact]
    public async Task FieldsSetAreReadBackAndCountedOnByThePrograms()
    {
        var miner = await Start<ManicMiner>();
        (miner.Score, miner.HighScore, miner.Lives, miner.Cavern, miner.KempstonJoystickEnabled) = (995, 123456, 16, 19, true);
        // The setters accept values at their top ends, such as 16 lives for Manic Miner; the
        // throws below show where each range stops.
        Assert.Equal((995, 123456, 16, 19, true), (miner.Score, miner.HighScore, miner.Lives, miner.Cavern, miner.KempstonJoystickEnabled));
        miner.ExecuteStep(ManicMinerAction.MoveRight);
        // 995 + 10 = 1005 shows the program carries its written score across the thousands.
        Assert.Equal(1005, miner.Score);
        Assert.Throws<ArgumentOutOfRangeException>(() => miner.Lives = 17);
        Assert.Throws<ArgumentOutOfRangeException>(() => miner.Score = -1);

        var horace = await Start<HungryHorace>();
        (horace.Score, horace.HighScore, horace.Lives, horace.SoundEnabled) = (65530, 4000, 9, false);
        Assert.Equal((65530, 4000, 9, false), (horace.Score, horace.HighScore, horace.Lives, horace.SoundEnabled));
        horace.ExecuteStep(HungryHoraceAction.Right);
        // 65530 + 10 wraps in a 16-bit word to 4 (65540 − 65536).
        Assert.Equal(4, horace.Score);
        Assert.Throws<ArgumentOutOfRangeException>(() => horace.Lives = 10);

        var chase = await Start<Deathchase>();
        (chase.Score, chase.HighScore, chase.Lives) = (990, 999999, 9);
        Assert.Equal((990, 999999, 9), (chase.Score, chase.HighScore, chase.Lives));
        chase.ExecuteStep(DeathchaseAction.Accelerate);
        Assert.Equal(1000, chase.Score);
        Assert.Throws<ArgumentOutOfRangeException>(() => chase.Lives = 10);
        // 1,000,000 is one past the largest score the setter accepts, 999999.
        Assert.Throws<ArgumentOutOfRangeException>(() => chase.Score = 1_000_000);
    }

    /// <summary>Copy, and the saved state (IHasSerializableState) restored into a new game.</summary>
    [Fact]
    public async Task CopyAndSavedStateRunOnIdentically()
    {
        var game = await Start<Deathchase>();
        game.ExecuteStep(DeathchaseAction.Fire);
        // A Copy and a new game restored from StateSerializer.Save must then step in lockstep with
        // the original.
        var copy = (Deathchase)game.Copy();
        var restored = new Deathchase();
        StateSerializer.Restore(restored, StateSerializer.Save(game));

        foreach (var action in new[] { DeathchaseAction.FireAccelerate, DeathchaseAction.Accelerate, DeathchaseAction.None })
        {
            var step = game.ExecuteStep(action);
            Assert.Equal(step, copy.ExecuteStep(action));
            Assert.Equal(step, restored.ExecuteStep(action));
        }
        // 220 is the score after all four steps, starting with Fire's 100.
        Assert.Equal((220, 3, 220), (copy.Score, copy.Lives, restored.Score));
        // Memory must match byte for byte, so neither Copy nor the saved state may drop anything
        // the program uses.
        Assert.Equal(game.Spectrum.Memory.AsSpan().ToArray(), copy.Spectrum.Memory.AsSpan().ToArray());
        Assert.Equal(game.Spectrum.Memory.AsSpan().ToArray(), restored.Spectrum.Memory.AsSpan().ToArray());
    }

    [Fact]
    public void CopyKeepsTheGamesScreenType()
    {
        // These games are not started; one ExecuteFrame draws a screen whose raw pixels the copy
        // must reproduce with the same ScreenType.
        foreach (var game in new Game[] { new ManicMiner(ScreenType.Accurate), new Deathchase(ScreenType.Fast) })
        {
            game.ExecuteFrame();
            Assert.Equal(game.Spectrum.Screen.Image.RawData.ToArray(), game.Copy().Spectrum.Screen.Image.RawData.ToArray());
        }
    }

    [Fact]
    public async Task DumpListsTheIncludeInDumpValues()
    {
        var game = await Start<ManicMiner>();
        game.ExecuteStep(ManicMinerAction.MoveRight);

        var html = game.Dump().ToHtml();

        Assert.Contains("<title>Manic Miner Dump</title>", html);
        foreach (var (name, value) in new[] { ("Score", "10"), ("Lives", "2"), ("Cavern", "0"), ("CavernName", "Stand-in cavern"), ("AirSupply", game.AirSupply.ToString()), ("KempstonJoystickEnabled", "False") })
        {
            // Each value is expected as a header cell, with its data cell on the next line.
            Assert.Contains($"<th>{name}</th>{Environment.NewLine}<td>{value}</td>", html);
        }
    }

    [Fact]
    public async Task AnActionIndexOutOfRangeIsRefused()
    {
        Game[] games = [await Start<ManicMiner>(), await Start<HungryHorace>(), await Start<Deathchase>()];
        foreach (var game in games)
        {
            // ActionCount is one past the last valid action index.
            Assert.Throws<ArgumentException>(() => game.ExecuteStep(game.ActionCount));
        }
    }

    [Fact]
    public async Task EveryActionReadsBackFromTheKeysItPresses()
    {
        Game[] games = [await Start<ManicMiner>(), await Start<HungryHorace>(), await Start<Deathchase>()];
        foreach (var game in games)
        {
            for (var actionIndex = 0; actionIndex < game.ActionCount; actionIndex++)
            {
                // Setting ActionIndex presses keys and reading it decodes them, so every index
                // must survive the round trip.
                game.ActionIndex = actionIndex;
                Assert.Equal(actionIndex, game.ActionIndex);
            }
        }

        var miner = (ManicMiner)games[0];
        // Q with Symbol Shift decodes to JumpLeft, while JumpLeft encodes as Space and O, so more
        // than one key set can map to the same action.
        Assert.Equal((ManicMinerAction.JumpLeft, Keys.Space | Keys.O), (miner.KeysToAction(Keys.Q | Keys.SymbolShift), miner.ActionToKeys(ManicMinerAction.JumpLeft)));
    }
}
