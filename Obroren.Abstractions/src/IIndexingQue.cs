/*
 * Crawler listener that keeps reported paths in an index queue, with eTag and checksum, and a
 * removal queue, each counted and dequeued separately.
 */
namespace Obroren.Abstractions
{
    public interface IIndexingQue : ICrawlerListener
    {
        int IndexQueCount { get; }

        int RemovalQueCount { get; }

        (string path, string etag, string checkSum) DequeItemFromIndexQue();

        string DequeRemovalQue();
    }
}
