/*
 * Builds a propstat element holding an HTTP status line and, when names are given, an empty
 * element for each listed property name.
 */
using Obroren.WebDAV.ResponseWriters;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;

namespace Obroren.WebDAV.Serilizaition
{
    /// <summary>
    /// https://www.webdav.org/specs/rfc4918.html#ELEMENT_propstat
    /// </summary>
    public static class PropStatSerilization
    {

        public static async Task SerializeAsync(IWebWriter ww, HttpStatusCode statusCode, string statusDescription, params string[] propNames)
        {
            // E.g. NotFound with 'Not Found' gives 'HTTP/1.1 404 Not Found'; a null or empty
            // description leaves 'HTTP/1.1 404'.
            string statusCodeString = "HTTP/1.1 " + ((int)statusCode).ToString(CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(statusDescription))
            {
                statusCodeString = statusCodeString + " " + statusDescription;
            }
            await ww.WriteStartObjectAsync("propstat", true);

            await ww.WriteElementStringAsync("status", statusCodeString);

            // Calling with no names passes an empty array, which still writes an empty prop; only
            // an explicit null omits it.
            if (propNames != null)
            {
                await ww.WriteStartObjectAsync("prop", false);
                foreach (var propName in propNames)
                {
                    await ww.WriteElementStringAsync(propName, true);
                }
                await ww.WriteEndObjectAsync();
            }
            await ww.WriteEndObjectAsync();

        }
    }
}
