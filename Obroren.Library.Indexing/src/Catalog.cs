/*
 * Tracks which storage paths are in the search index and under what hash, so callers can tell
 * whether an item needs indexing again. The path-to-hash map is filled from the search indexer
 * when the object is built, then kept up to date by AddToCatalog and RemoveFromCatalog, and
 * GetItemStatus compares a fresh hash against it. Deserialize can instead rebuild the map from a
 * compressed file. Dispose drops the map, so no member may be used after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Obroren.Abstractions;

namespace Obroren.Library.Indexing
{
    class Catalog : IDisposable
    {
        /// <summary>
        /// Result of GetItemStatus; the hash comparison ignores case, so a stored "AB12" and a
        /// given "ab12" count as IndexedCurrent.
        /// </summary>
        public enum ItemStatus
        {
            IndexedCurrent,
            IndexedChanged,
            NotIndexed
        }


        /// <summary>
        /// Path-to-hash map; null after Dispose.
        /// </summary>
        Dictionary<string, string> _catalogDictionary;

        DateTime lastSerilizationTime;

        private readonly ISearchIndexer searchIndexer;

        ~Catalog()
        {
            Destroy(false);
        }

        internal Catalog(DcDirectoryHelper catalogDir, ISearchIndexer searchIndexer)
        {
            this.searchIndexer = searchIndexer;
            _catalogDictionary = this.searchIndexer.GetAllItems();
            lastSerilizationTime = DateTime.Now;
        }

        public void Dispose()
        {
            Destroy(true);
            GC.SuppressFinalize(this);
        }

        void Destroy(bool disposing)
        {
            if (disposing)
            {
                _catalogDictionary = null;
            }
        }

        /// <summary>
        /// Acts as an upsert: calling twice with the same path keeps only the last hash.
        /// </summary>
        public void AddToCatalog(string itemPath, string hash)
        {
            if (_catalogDictionary.ContainsKey(itemPath))
            {
                _catalogDictionary[itemPath] = hash;
            }
            else
            {
                _catalogDictionary.Add(itemPath, hash);
            }
        }


        /// <summary>
        /// Subitems are removed only when itemPath itself is a key. The prefix test ignores case
        /// and does not look for a separator, so for "/docs/" it also removes "/docs/a.txt" and
        /// "/DOCS/b/c.txt". Keys are copied to an array first because removing entries while
        /// enumerating the dictionary's key collection throws.
        /// </summary>
        public void RemoveFromCatalog(string itemPath, bool subitems)
        {
            if (_catalogDictionary.ContainsKey(itemPath))
            {
                _catalogDictionary.Remove(itemPath);

                if (subitems)
                {
                    string[] allKeys = new string[_catalogDictionary.Keys.Count];
                    _catalogDictionary.Keys.CopyTo(allKeys, 0);

                    foreach (string key in allKeys)
                    {
                        if (key.StartsWith(itemPath, StringComparison.OrdinalIgnoreCase))
                        {
                            _catalogDictionary.Remove(key);
                        }
                    }
                }
            }
        }

        public ItemStatus GetItemStatus(string itemPath, string hash)
        {
            //try to get from dictionary
            string storedHash = String.Empty;
            // hash must be non-null whenever itemPath is stored, because Equals is called on it.
            if (_catalogDictionary.TryGetValue(itemPath, out storedHash))
            {
                if (hash.Equals(storedHash, StringComparison.OrdinalIgnoreCase))
                    return ItemStatus.IndexedCurrent;
                else
                    return ItemStatus.IndexedChanged;
            }

            return ItemStatus.NotIndexed;
        }


        /// <summary>
        /// Read from file system
        /// </summary>
        /// <param name="catalogFilePath"></param>
        void Deserialize(string catalogFilePath)
        {
            // A missing file gives an empty map rather than an error.
            if (!File.Exists(catalogFilePath))
                _catalogDictionary = new Dictionary<string, string>(0);
            else
            {
                // File layout: a raw Deflate stream holding an Int32 entry count, then that many
                // key/value pairs of length-prefixed strings as BinaryReader.ReadString reads
                // them. Arguments are evaluated left to right, so the first string read is the
                // key; a repeated key makes Add throw.
                using (var fs = File.OpenRead(catalogFilePath))
                {
                    //Load and open a compressed stream
                    using (var gzipSteam = new DeflateStream(fs, CompressionMode.Decompress))
                    {
                        using (BinaryReader reader = new BinaryReader(gzipSteam))
                        {
                            //read count
                            int count = reader.ReadInt32();

                            _catalogDictionary = new Dictionary<string, string>(count);

                            while (count-- > 0)
                            {
                                _catalogDictionary.Add(reader.ReadString(), reader.ReadString());
                            }
                        }
                    }
                }
            }
        }
    }
}
