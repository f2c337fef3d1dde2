/*
 * Keeps a list of callbacks under a lock and calls each one with an event, then runs the optional
 * afterDispatch action. Exceptions thrown by callbacks are swallowed. The array is replaced on
 * every change rather than edited, so Broadcast can iterate without the lock over whichever array
 * it read. Subscribing the same delegate twice throws, and disposing the returned object removes
 * it.
 */
namespace TordeBex.OakEmu.Machines.ZXSpectrum;

internal sealed class Subscription<T>
{
    private readonly Action<T>? afterDispatch;
    private readonly Lock @lock;
    private Action<T>[] subscriptions;

    public Subscription(Action<T>? afterDispatch = null)
    {
        this.afterDispatch = afterDispatch;
        @lock = new Lock();
        subscriptions = [];
    }

    internal bool HasSubscribers => subscriptions.Length != 0;

    internal IDisposable SubscribeToUpdates(Action<T> onEvent)
    {
        using (@lock.EnterScope())
        {
            if (subscriptions.Contains(onEvent))
            {
                throw new InvalidOperationException("Already subscribed.");
            }
            subscriptions = subscriptions.Append(onEvent).ToArray();
        }

        return new Disposable(() => Unsubscribe(onEvent));
    }

    private void Unsubscribe(Action<T> onEvent)
    {
        using (@lock.EnterScope())
        {
            subscriptions = subscriptions.Where(x => x != onEvent).ToArray();
        }
    }

    internal void Broadcast(T @event)
    {
        foreach (var callback in subscriptions)
        {
            try
            {
                callback(@event);
            }
            catch
            {
                // We don't want someone else's subscription blowing up the emulator.
            }
        }

        afterDispatch?.Invoke(@event);
    }
}
