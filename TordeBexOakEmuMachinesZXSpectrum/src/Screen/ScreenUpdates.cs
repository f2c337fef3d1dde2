/*
 * Gives subscribers a copy of each frame and reuses PixelImage buffers through a concurrent pool.
 * OnFrame returns at once when nobody is subscribed. Otherwise it copies the frame into a pooled
 * or new buffer and broadcasts that buffer. ReturnBuffer is passed to the Subscription as its
 * callback for giving buffers back.
 */
using System.Collections.Concurrent;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Screen;

internal sealed class ScreenUpdates
{
    private readonly Subscription<PixelImage> subscription;
    private readonly int width;
    private readonly int height;
    private readonly ConcurrentBag<PixelImage> pixelImagePool = new();

    public ScreenUpdates(int width, int height)
    {
        this.width = width;
        this.height = height;
        subscription = new Subscription<PixelImage>(ReturnBuffer);
    }

    internal IDisposable SubscribeToUpdates(Action<IReadOnlyPixelImage> onFrame)
    {
        return subscription.SubscribeToUpdates(onFrame);
    }

    internal void OnFrame(IReadOnlyPixelImage frame)
    {
        if (!subscription.HasSubscribers)
        {
            return;
        }

        var buffer = GetBuffer();
        // Subscribers get a snapshot, while the live frame image goes on being drawn.
        frame.RawData.CopyTo(buffer.RawData);

        subscription.Broadcast(buffer);
    }

    private PixelImage GetBuffer()
    {
        // When the pool is empty, a new buffer is allocated with the fixed width and height.
        return !pixelImagePool.TryTake(out var result) ? new PixelImage(width, height) : result;
    }

    private void ReturnBuffer(PixelImage buffer)
    {
        pixelImagePool.Add(buffer);
    }
}
