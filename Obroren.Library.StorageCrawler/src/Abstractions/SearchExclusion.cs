using Obroren.Types;

namespace Obroren.StorageCrawler.Abstractions
{
    /// <summary>
    /// The containers the crawler leaves out, together with everything below them.
    /// </summary>
    public class SearchExclusion
    {
        public SearchExclusion(ContainerPath[] paths)
        {
            Paths = paths;
        }

        public ContainerPath[] Paths { get; }

        public bool IsExcluded(ResourcePath path) => Paths.Any(p => path.IsEqualOrSubResourceOf(p));
    }
}
