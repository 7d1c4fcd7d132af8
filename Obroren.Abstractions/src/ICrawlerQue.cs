/*
 * Queue of path strings: Add puts one in, Dequeue takes one out, and Count reports how many
 * remain.
 */
namespace Obroren.Abstractions
{
    public interface ICrawlerQue
    {
        void Add(string path);

        int Count { get; }

        string Dequeue();
    }
}
