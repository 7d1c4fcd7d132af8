/*
 * Chooses the response writer from the accept type: JSON gets a JSONWebWriter and any other value
 * gets an XMLWebWriter, either wrapped around a given TextWriter or built with its parameterless
 * constructor.
 */
using System.IO;

namespace Obroren.Web.DAV.Server.ResponseWriters
{
    public static class WebWriters
    {
        public static IWebWriter GetWriter(TextWriter textWriter, EnumAcceptType acceptType)
        {
            if (acceptType == EnumAcceptType.JSON)
            {
                return new JSONWebWriter(textWriter);
            }

            return new XMLWebWriter(textWriter);
        }

        public static IWebWriter GetWriter(EnumAcceptType acceptType)
        {
            if (acceptType == EnumAcceptType.JSON)
            {
                return new JSONWebWriter();
            }

            return new XMLWebWriter();
        }
    }
}
