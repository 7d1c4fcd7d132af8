/*
 * Returns the JSON writer when the accept type is JSON and the XML writer for every other value,
 * either buffered in memory or writing to the given TextWriter.
 */
using Obroren.WebDAV.Abstractions;

namespace Obroren.WebDAV.ResponseWriters;

public static class WebWriters
{
    public static IWebWriter GetWriter(TextWriter textWriter, EnumAcceptType acceptType) =>
        acceptType == EnumAcceptType.JSON ? new JSONWebWriter(textWriter) : new XMLWebWriter(textWriter);

    public static IWebWriter GetWriter(EnumAcceptType acceptType) =>
        acceptType == EnumAcceptType.JSON ? new JSONWebWriter() : new XMLWebWriter();
}
