/*
 * Gets a game image from a list of URLs, each mapped to a temp-directory file named after the
 * URL's last path segment. An existing cached file for any URL is used before any download is
 * tried. Otherwise the URLs are downloaded in order and the first success is loaded. A download
 * error moves on to the next URL, cancellation propagates, and if all fail an IOException lists
 * every URL.
 */
using System.Net.Http;
using TordeBex.OakIO;
using TordeBex.OakIO.ZXSpectrum;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Games;

public abstract class WebSourceGame<TAction>(ZXSpectrumOptions options) : Game<TAction>(options)
    where TAction : struct, Enum
{
    protected abstract IEnumerable<Uri> GameUrls { get; }

    protected override async Task<IOFile> LoadGameAsync(CancellationToken cancellationToken)
    {
        var cachePath = await EnsureGameCachedAsync(cancellationToken).ConfigureAwait(false);

        return ZXSpectrumFileFormat.Load(cachePath);
    }
    
    private async Task<string> EnsureGameCachedAsync(CancellationToken cancellationToken)
    {
        // The list is built once so both passes use the same entries. The whole cache pass runs
        // first, so a cached copy from a later source beats downloading an earlier one.
        var gameDetails = EnumerateGameDetails().ToList();
        foreach (var (_, cachePath) in gameDetails)
        {
            if (File.Exists(cachePath))
            {
                return cachePath;
            }
        }

        foreach (var (uri, cachePath) in gameDetails)
        {
            if (await DownloadGameAsync(uri, cachePath, cancellationToken).ConfigureAwait(false))
            {
                return cachePath;
            }
        }

        throw new IOException($"Failed to get download game from any of {string.Join(", ", GameUrls)}.");
    }

    private static async Task<bool> DownloadGameAsync(Uri uri, string cachePath, CancellationToken cancellationToken)
    {
        using var httpClient = new HttpClient();
        try
        {
            await using var response = await httpClient.GetStreamAsync(uri, cancellationToken).ConfigureAwait(false);
            // The image is written beside the cache path and moved into place only once complete,
            // so a failed copy leaves no partial file at the cache path.
            var partialPath = cachePath + ".part";
            await using (var file = File.Create(partialPath))
            {
                await response.CopyToAsync(file, cancellationToken).ConfigureAwait(false);
            }

            File.Move(partialPath, cachePath, true);

            return true;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            return false;
        }
    }

    private IEnumerable<GameDetails> EnumerateGameDetails()
    {
        var temp = Path.GetTempPath();

        foreach (var uri in GameUrls)
        {
            // Two URLs ending in the same file name would share one cache path.
            var filename = uri.Segments.Last();
            var cachePath = Path.Combine(temp, filename);

            yield return new GameDetails(uri, cachePath);
        }
    }

    private sealed record GameDetails(Uri Url, string CachePath);
}
