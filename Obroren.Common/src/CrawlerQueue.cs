namespace Obroren.Common;

/// <summary>
/// The paths waiting for the storage crawler; one instance is shared through DI.
/// </summary>
public class CrawlerQueue
{
    public Queue<string> CrawlerQue { get; } = new();
}
