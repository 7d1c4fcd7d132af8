using Obroren.Functional;
using Obroren.WebDAV.ResponseWriters;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obroren.WebDAV.Serilizaition
{
    public static class CurrentUserPriviligeSerilization
    {
        /// <summary>
        /// Each privilege becomes an empty element named after it inside its own privilege wrapper,
        /// as in the ACL output; a failed lookup writes a status entry inside the set instead.
        /// </summary>
        public static async Task SerializeAsync(IWebWriter rw, Result<IEnumerable<string>> result)
        {
            await rw.WriteStartObjectAsync("current-user-privilege-set", false);
            await result.Match(
                async (privileges) =>
                {
                    await rw.WriteStartArrayAsync("privilege");
                    foreach (var privilege in privileges)
                    {
                        await rw.WriteStartObjectAsync("privilege", true);
                        await rw.WriteStartObjectAsync(privilege, false);
                        await rw.WriteEndObjectAsync();
                        await rw.WriteEndObjectAsync();
                    }
                    await rw.WriteEndArrayAsync();
                },
                async (ex) =>
                {
                    await Serialization.WriteExceptionAsync(ex, rw);
                }
                );
            await rw.WriteEndObjectAsync();
        }
    }
}
