/*
 * Holds the index field names shared by the searcher's queries and result reading, and the date
 * format used to turn dates into sortable longs.
 */
namespace Obroren.Indexer.LuceneCore
{
    using System;

    internal static class LuceneServiceCommon
    {
        /// <summary>
        /// Formats a DateTime as 14 digits, year first, so the digits parse to a long whose numeric
        /// order follows time order.
        /// </summary>
        internal static string DATEFORMAT_CONVERTABLE = "yyyyMMddHHmmss";
        internal static string FULL_PATH = "fullpath";
        internal static string FIELD_PATH_UPPERCASE = "path";
        internal static string FIELD_NAME_UPPERCASE = "name";
        internal static string FIELD_NAME_UPPERCASE_REVERSE = "reversename";
        internal static string FIELD_TYPE = "type";
        internal static string FIELD_CONTENTTYPE = "contenttype";
        internal static string FIELD_ContentSize = "size";
        internal static string FIELD_TITLE = "title";
        internal static string FIELD_DESC = "desc";
        internal static string FIELD_CONTENT = "content";
        internal static string FIELD_OWNER = "owner";
        internal static string FIELD_LAST_WRITE_TIME = "lastwritetime";
        internal static string FIELD_CREATION_TIME = "creationtime";
        internal static string FIELD_ETAG = "etag";

        /// <summary>
        /// Reads the year from the first four characters and each following pair as month, day,
        /// hour, minute and second. A string shorter than 14 characters makes Substring throw, and
        /// out-of-range parts make the DateTime constructor throw.
        /// </summary>
        internal static DateTime DateFromString(string dateString)
        {
            var year = Convert.ToInt32(dateString.Substring(0, 4));
            var month = Convert.ToInt32(dateString.Substring(4, 2));
            var day = Convert.ToInt32(dateString.Substring(6, 2));
            var hour = Convert.ToInt32(dateString.Substring(8, 2));
            var minute = Convert.ToInt32(dateString.Substring(10, 2));
            var seconds = Convert.ToInt32(dateString.Substring(12, 2));
            return new DateTime(year, month, day, hour, minute, seconds);
        }
    }
}
