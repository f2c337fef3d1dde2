/*
 * Work list of locations, handed out first in, first out, that ignores repeats. A location enters
 * the queue only on its first Enqueue, and marking it processed blocks any later Enqueue.
 * HasBeenQueued stays true after a location is dequeued.
 */
namespace TordeBex.OakAsm.Disassembly;

internal sealed class DisassemblerQueue
{
    private readonly HashSet<Location> queued = new();
    private readonly Queue<Location> queue = new();
    
    public void Enqueue(Location location)
    {
        if (queued.Add(location))
        {
            queue.Enqueue(location);
        }
    }
    
    public void Enqueue(IEnumerable<Location> locations)
    {
        foreach (var location in locations)
        {
            Enqueue(location);
        }
    }

    public bool TryDequeue(out Location location) => queue.TryDequeue(out location);

    public bool HasBeenQueued(Location location) => queued.Contains(location);

    public void MarkAsProcessed(Location location) => queued.Add(location);
}
