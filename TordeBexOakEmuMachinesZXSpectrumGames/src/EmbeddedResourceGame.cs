/*
 * Loads the game image from an embedded resource named after the concrete subclass, so a subclass
 * named HungryHorace reads Resources.HungryHorace.z80. The resource is parsed with
 * ZXSpectrumFileFormat and returned as an already completed task.
 */
using TordeBex.OakIO.ZXSpectrum;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Games;

public abstract class EmbeddedResourceGame<TAction> : Game<TAction>
    where TAction : struct, Enum
{
    protected EmbeddedResourceGame(ZXSpectrumOptions options)
        : base(options)
    {
    }

    protected override Task<OakIO.IOFile> LoadGameAsync(CancellationToken cancellationToken)
    {
        var filename = GetType().Name + ".z80";
        // The resource name is resolved relative to the namespace of EmbeddedResourceGame.
        using var stream = typeof(EmbeddedResourceGame<>).Assembly.GetManifestResourceStream(typeof(EmbeddedResourceGame<>), "Resources." + filename);
        return Task.FromResult<OakIO.IOFile>(ZXSpectrumFileFormat.Load(filename, stream!));
    }
}
