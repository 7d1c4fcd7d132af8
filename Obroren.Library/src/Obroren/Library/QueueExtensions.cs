/*
 * Enqueues an item on one queue or on every queue in a list, skipping each queue that already
 * holds an equal item. Each duplicate check scans the whole queue, so its cost grows with queue
 * length.
 */
namespace Obroren.Library
{
    public static class QueueExtensions
    {
        public static void AddtoAll(this List<Queue<string>> queList, string queItem)
        {
            foreach (var item in queList)
            {
                if (!item.Contains(queItem))
                    item.Enqueue(queItem);
            }
        }

        /// <summary>
        /// Tuple items compare by value across all three fields. The same path with a different
        /// eTag or checksum counts as new and is enqueued again.
        /// </summary>
        public static void AddtoAll(this List<Queue<(string path, string eTag, string checkSum)>> queList, string path, string eTag, string checkSum)
        {
            var queItem = (path, eTag, checkSum);
            foreach (var item in queList)
            {
                if (!item.Contains(queItem))
                    item.Enqueue(queItem);
            }
        }
        public static void AddtoQueue(this Queue<string> queue, string queItem)
        {
            if (queue.Contains(queItem))
                return;
            queue.Enqueue(queItem);
        }
    }
}
