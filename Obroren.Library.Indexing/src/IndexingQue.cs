/*
 * Holds two FIFO queues: items to index and paths to remove. Index items are packed as
 * "path|eTag|checkSum" with null parts stored as empty, and split back into a tuple on dequeue.
 * Both queues skip an exact duplicate that is already waiting.
 */
using Obroren.Abstractions;
using System.Collections.Generic;

namespace Obroren.Library.Indexing
{
    public class IndexingQue : IIndexingQue, ICrawlerListener
    {
        private readonly Queue<string> indexQue;
        private readonly Queue<string> removalQue;

        public IndexingQue()
        {
            removalQue = new Queue<string>();
            indexQue = new Queue<string>();
        }

        public void AddPathToQueue(string path, string eTag, string checkSum)
        {
            if (string.IsNullOrEmpty(path))
                return;

            string content = path + "|" + (eTag ?? string.Empty) + "|" + (checkSum ?? string.Empty);

            // Duplicates are judged on the whole packed string, so the same path with a new eTag
            // is queued a second time.
            if (!indexQue.Contains(content))
                indexQue.Enqueue(content);
        }

        (string, string, string) IIndexingQue.DequeItemFromIndexQue()
        {
            var ss = indexQue.Dequeue().Split('|');

            return (ss[0], ss[1], ss[2]);
        }

        int IIndexingQue.IndexQueCount => indexQue.Count;
        int IIndexingQue.RemovalQueCount => removalQue.Count;

        string IIndexingQue.DequeRemovalQue()
        {
            return removalQue.Dequeue();
        }

        /// <summary>
        /// Unlike AddPathToQueue, null or empty paths are not filtered here.
        /// </summary>
        public void AddPathToRemovalQueue(string path)
        {
            if (!removalQue.Contains(path))
                removalQue.Enqueue(path);
        }
    }
}
