/*
 * Lets a crawler report paths to index, with eTag and checksum, or paths to remove; the extensions
 * send each report to every listener in a list.
 */
using System.Collections.Generic;

namespace Obroren.Abstractions
{
    public interface ICrawlerListener
    {
        void AddPathToQueue(string path, string eTag, string checkSum);

        void AddPathToRemovalQueue(string path);
    }

    public static class ICrawlerExtensions
    {
        public static void AddPathToQueue(this List<ICrawlerListener> list, string path, string eTag, string checkSum)
        {
            // Listeners are called in list order; if one throws, the ones after it are not called.
            list.ForEach(c => c.AddPathToQueue(path, eTag, checkSum));
        }

        public static void AddPathToRemovalQueue(this List<ICrawlerListener> list, string path)
        {
            list.ForEach(c => c.AddPathToRemovalQueue(path));
        }
    }
}
