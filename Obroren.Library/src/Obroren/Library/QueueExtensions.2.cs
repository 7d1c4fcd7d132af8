/*
 * Extensions that enqueue an item only when the target queue does not already contain it, either
 * into every queue of a list or into one queue under a lock.
 */
namespace Obroren.Library;

public static class QueueExtensions
{
    /// <summary>
    /// Each queue checks separately, so an item already present in one queue is still added to the
    /// others; Contains scans the whole queue.
    /// </summary>
    public static void AddtoAll(this List<Queue<string>> queList, string queItem)
    {
        foreach (Queue<string> que in queList)
        {
            if (!que.Contains(queItem))
            {
                que.Enqueue(queItem);
            }
        }
    }
    /// <summary>
    /// Duplicates are judged on the whole (path, eTag, checksum) tuple, so the same path with a
    /// different checksum is enqueued again.
    /// </summary>
    public static void AddtoAll(this List<Queue<(string,string,string)>> queList, string path, string eTag, string checkSum)
    {
        (string, string, string) pathEtagCheckSum = (path, eTag, checkSum);

        foreach (Queue<(string, string, string)> que in queList)
        {
            if (!que.Contains(pathEtagCheckSum))
            {
                que.Enqueue(pathEtagCheckSum);
            }
        }
    }
    
    /// <summary>
    /// The Contains check and the Enqueue happen under one lock, so two callers cannot both add the
    /// same item.
    /// </summary>
    public static void AddtoQueue(this Queue<string> queue, string queItem)
    {
        // The crawler takes items out under the same lock.
        lock (queue)
        {
            if (queue.Contains(queItem))
                return;

            queue.Enqueue(queItem);
        }
    }
}
