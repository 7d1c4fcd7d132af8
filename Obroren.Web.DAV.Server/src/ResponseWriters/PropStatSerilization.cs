/*
 * Writes one propstat item whose status line is built from the numeric HTTP code plus an optional
 * description. When property names are given, it adds a prop object that lists each name with the
 * value true.
 */
using System.Globalization;
using System.Net;

namespace Obroren.Web.DAV.Server.ResponseWriters
{
    internal static class PropStatSerilization
    {
        public static void Serialize(IWebWriter ww, HttpStatusCode statusCode, string statusDescription, string[] propNames)
        {
            // For example, NotFound with "Not Found" gives "HTTP/1.1 404 Not Found", and an empty
            // description leaves just "HTTP/1.1 404".
            string statusLine = "HTTP/1.1 " + ((int)statusCode).ToString(CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(statusDescription))
            {
                statusLine = statusLine + " " + statusDescription;
            }

            // The propstat is written as an array item, so the caller must have an array or a
            // parent element open.
            ww.WriteStartObject("propstat", true);

            ww.WriteElementString("status", statusLine);
            if (propNames != null)
            {
                ww.WriteStartObject("prop", false);

                foreach (string propName in propNames)
                {
                    ww.WriteElementString(propName, true);
                }

                ww.WriteEndObject();
            }

            ww.WriteEndObject();
        }
    }
}
