using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Obroren.Abstractions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Awaits without returning to the captured context (ConfigureAwait(false)).
        /// </summary>
        public static ConfiguredTaskAwaitable<T> NoContext<T>(this Task<T> task) => task.ConfigureAwait(false);

        public static ConfiguredTaskAwaitable NoContext(this Task task) => task.ConfigureAwait(false);
    }
}
