/*
 * Writes a metadata result as nested elements: each outer key becomes an element whose children
 * are that key's inner name and value pairs. On failure the status line is wrapped in a meta
 * element instead.
 */
using Obroren.Functional;
using Obroren.WebDAV.ResponseWriters;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obroren.WebDAV.Serilizaition
{
    public static  class MetaSerilization
    {

        public static async Task SerializeAsync(IWebWriter rw, Result<Dictionary<string, Dictionary<string, object>>> result)
        {
            await result.Match(
                async (metaCollection) =>
                {
                    // An empty collection writes nothing, not even a wrapper element.
                    if (metaCollection.Count > 0)
                    {
                        foreach (var metaName in metaCollection.Keys)
                        {
                            await rw.WriteStartObjectAsync(metaName, false);
                            var metaData = metaCollection[metaName];
                            foreach (var metafieldName in metaData.Keys)
                            {
                                // Null values become empty text and others use ToString, e.g.
                                // outer key tags with color = red and n = 3 writes a tags element
                                // holding color 'red' and n '3'.
                                var val = metaData[metafieldName]?.ToString() ?? string.Empty;                                
                                await rw.WriteElementStringAsync(metafieldName, val);                                
                            }
                            await rw.WriteEndObjectAsync();
                        }
                    }
                },
                async ex =>
                {
                    await rw.WriteStartObjectAsync("meta", false);
                    await Serialization.WriteExceptionAsync(ex, rw);
                    await rw.WriteEndObjectAsync();
                }
                );
        }
    }
}
