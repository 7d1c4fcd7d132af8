/*
 * FIFO of paths for the crawler: null or empty paths are dropped, and a path already waiting is
 * not added again, though one that has been dequeued can be queued anew. Dequeue on an empty queue
 * throws, so callers check Count first.
 */
using Obroren.Abstractions;
using System.Collections.Generic;

namespace Obroren.Library.Indexing
{
    public class CrawlerQue : ICrawlerQue
    {
        readonly Queue<string> crawlerQue;

        public CrawlerQue()
        {
            crawlerQue = new Queue<string>();
        }


        int ICrawlerQue.Count => crawlerQue.Count;

        string ICrawlerQue.Dequeue()
        {
            return crawlerQue.Dequeue();
        }

        void ICrawlerQue.Add(string path)
        {
            if (string.IsNullOrEmpty(path))
                return;

            if (!crawlerQue.Contains(path))
                crawlerQue.Enqueue(path);
        }
    }
}
