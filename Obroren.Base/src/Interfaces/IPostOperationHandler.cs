using Obroren.Common;

namespace Obroren.Base.Interfaces
{
    /// <summary>
    /// Handling operations after they occurr. e.g, update properties when a file is changed, etc.
    /// Only rest errors are not allowed post handling.  Post Handles are not allowed to fail the current operation
    /// </summary>
    public interface IPostOperationHandler
    {
        /// <summary>
        /// Process post handling of resource path
        /// </summary>
        void Run(ResourcePath resourcePath);
    }
}
