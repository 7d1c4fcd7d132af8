/*
 * Turns search parameters into Lucene boolean queries and runs them against a shared
 * SearcherManager, looks up one item from its path, and lists every indexed path with its etag.
 * Search refreshes the manager and acquires a searcher. QueryBuilder then combines a scope clause
 * with a group of where clauses; each where element is sent by property name to a helper that adds
 * one clause, with an occur taken from its logical operator. Up to 1000 hits are read through
 * SearchIterator and GetResourcePath into SearchResult objects. Searchers taken with Acquire are
 * handed back with Release in finally blocks once their hits are read. Query values are uppercased
 * before matching, mostly through ToUpperIndexable.
 */
namespace Obroren.Indexer.LuceneCore
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using Obroren.SearchService.Abstractions;

    using Lucene.Net.Analysis;
    using Lucene.Net.Documents;
    using Lucene.Net.Index;
    using Lucene.Net.QueryParsers.Classic;
    using Lucene.Net.Search;
    using Lucene.Net.Store;
    using Lucene.Net.Util;

    using Microsoft.Extensions.Logging;

    /// <summary>
    /// Holds no state of its own: each method gets the manager, analyzer or index directory it
    /// works on from its caller.
    /// </summary>
    internal static class LuceneSearcher
    {
        /// <summary>
        /// Searches using lucene.
        /// </summary>
        /// <param name="searchManager">Lucene search manager.</param>
        /// <param name="analyzer">Lucene analyzer.</param>
        /// <param name="searchParams">Search parameters.</param>
        /// <param name="cancelToken">Cancellation token.</param>
        /// <returns>A query reuslt.</returns>
        public static IEnumerable<ISearchResult> Search(SearcherManager searchManager, Analyzer analyzer, SearchParameters searchParams, CancellationToken cancelToken)
        {
            // Any failure leaves this method as an ApplicationException whose message carries the
            // original message. That includes the OperationCanceledException raised by the
            // cancellation checks. Only ThreadAbortException passes through unchanged.
            try
            {
                // Blocks until the manager has reopened on the latest committed index changes, so
                // documents written since the last search are visible; it runs before Acquire so
                // that the acquired searcher is the refreshed one.
                searchManager.MaybeRefreshBlocking();
                cancelToken.ThrowIfCancellationRequested();

                // Acquire takes a reference on the current searcher; the matching Release in the
                // finally block below must run exactly once for it.
                var indexSearcher = searchManager.Acquire();
                try
                {
                    // QueryBuilder can throw, for example ArgumentOutOfRangeException for an
                    // operator a numeric field does not support, or a parse error from the content
                    // parser; both end up wrapped by the outer catch.
                    var query = QueryBuilder(analyzer, searchParams);

                    cancelToken.ThrowIfCancellationRequested();
                    // Only the 1000 best-scoring matches are kept; any further matches are dropped
                    // without notice.
                    var hits = indexSearcher.Search(query, 1000);
                    cancelToken.ThrowIfCancellationRequested();

                    // SearchIterator is lazy: it is read here, while the searcher and its directory
                    // are open, and the searcher is then released, also when the search fails.
                    return SearchIterator(indexSearcher, hits, cancelToken).ToList();
                }
                finally
                {
                    // Runs after ToList has read every hit, so no document is loaded from a
                    // released searcher.
                    searchManager.Release(indexSearcher);
                }
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Error occurred while searching a term. Error :" + ex.Message);
            }
        }

        /// <summary>
        /// Search by item path.
        /// </summary>
        /// <param name="searchManager">Lucene search manager.</param>
        /// <param name="analyzer">Analyzer.</param>
        /// <param name="itemPath">Path of a resource to search.</param>
        /// <returns>A query result.</returns>
        public static ISearchResult SearchByPath(SearcherManager searchManager, Analyzer analyzer, string itemPath)
        {
            try
            {
                // Null and the root path have no parent and name to look up, so both give null
                // without touching the index.
                if (itemPath == null) return null;
                if (itemPath == "/") return null;

                // Normalises to forward slashes: on Windows docs\q1.txt becomes docs/q1.txt; where
                // the separator is already '/', nothing changes.
                itemPath = itemPath.Replace(Path.DirectorySeparatorChar, '/');
                // TrimEnd removes every trailing slash, so a folder given as "/docs/reports/" is
                // looked up as "/docs/reports".
                if (itemPath.EndsWith("/")) itemPath = itemPath.TrimEnd('/');

                // Splits at the last slash: "/docs/reports/q1.txt" gives idx 13, parent
                // "/docs/reports/" with its trailing slash kept, and name "q1.txt". A path with no
                // slash, such as "q1.txt", gets parent "/".
                var idx = itemPath.LastIndexOf('/');
                var parentPath = idx == -1 ? "/" : itemPath.Substring(0, idx) + "/";
                var itemname = idx == -1 ? itemPath : itemPath.Substring(idx + 1);

                var booleanQuery = new BooleanQuery();
                // Both clauses are exact term matches on the uppercased parent path and name, and
                // both are MUST, so a document matches only when both values agree with the
                // indexed terms character for character.
                var pathQuery = new Lucene.Net.Search.TermQuery(new Term(LuceneServiceCommon.FIELD_PATH_UPPERCASE, parentPath.ToUpperIndexable()));
                var pathQuery2 = new Lucene.Net.Search.TermQuery(new Term(LuceneServiceCommon.FIELD_NAME_UPPERCASE, itemname.ToUpperIndexable()));
                booleanQuery.Add(pathQuery, Occur.MUST);
                booleanQuery.Add(pathQuery2, Occur.MUST);
                var searcher = searchManager.Acquire();
                // Only the single best hit is asked for; if several documents share this parent
                // and name, the others are not seen.
                var res = searcher.Search(booleanQuery, 1);
                var scoreDocs = res.ScoreDocs;

                try
                {
                    // The loop returns on its first hit; with no hits it ends and the method falls
                    // through to null.
                    foreach (var scoreDoc in scoreDocs)
                    {
                        var doc = searcher.Doc(scoreDoc.Doc);
                        return GetResourcePath(doc);
                    }
                }
                finally
                {
                    // Also runs when the return inside the loop leaves the try, so the searcher is
                    // released before the result is handed back.
                    searchManager.Release(searcher);
                }

                return null;
            }
            catch (Exception ex)
            {
                // Unlike Search, this wraps into a plain Exception whose message includes the path
                // and the full text of the original exception.
                throw new Exception("Error occurred while searching by ItemPath from the index. path:[" + itemPath + "]. Error :" + ex.Message + "\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Returns all index items in a dictionary where
        /// The key is the item path, and the value is the item's etag.
        /// </summary>
        /// <param name="indexDirectoryPath">Index path.</param>
        /// <param name="cancelToken">Cancellation token.</param>
        /// <returns>A dictionary.</returns>
        public static Dictionary<string, string> GetAllItems(string indexDirectoryPath, CancellationToken cancelToken)
        {
            // The result is never null: a missing or empty index directory yields this empty
            // dictionary without opening an index.
            var all = new Dictionary<string, string>();

            if (!System.IO.Directory.Exists(indexDirectoryPath))
                return all;

            if (System.IO.Directory.EnumerateFiles(indexDirectoryPath).Any() == false)
                return all;

            // Opens its own directory and manager on the path instead of using a shared
            // SearcherManager; both are disposed when the block ends, after the searcher has been
            // released.
            using (var fSDirectory = FSDirectory.Open(new DirectoryInfo(indexDirectoryPath)))
            using (var searchManager = new SearcherManager(fSDirectory, null))
            {
                var searcher = searchManager.Acquire();

                try
                {
                    // Walks every document id from 0 to MaxDoc - 1 and reads the stored fields of
                    // each live one; deleted documents not yet merged away are skipped.
                    var totalItems = searcher.IndexReader.MaxDoc;
                    // Live docs are null when the index has no deletions, in which case every id
                    // from 0 to MaxDoc - 1 is read.
                    var liveDocs = MultiFields.GetLiveDocs(searcher.IndexReader);
                    // Counts repeated documents that carry the same path and etag; these counts
                    // are not part of the returned dictionary.
                    var duplicate = new Dictionary<string, int>();
                    cancelToken.ThrowIfCancellationRequested();
                    for (int i = 0; i < totalItems; i++)
                    {
                        // Checked once per document, so cancelling stops the walk within one
                        // document read, and the finally still releases the searcher.
                        cancelToken.ThrowIfCancellationRequested();
                        var doc = liveDocs == null || liveDocs.Get(i) ? searcher.IndexReader.Document(i) : null;

                        if (doc != null)
                        {
                            // doc.Get returns null for a field the document lacks; a null path
                            // makes the dictionary calls below throw ArgumentNullException.
                            var path = doc.Get(LuceneServiceCommon.FULL_PATH);
                            var etag = doc.Get(LuceneServiceCommon.FIELD_ETAG);
                            // Documents are read in id order, and the later one wins when etags
                            // differ. For example, ids 3 ("/a.txt", "e1") and 7 ("/a.txt", "e2")
                            // leave "e2". Equal etags leave the entry unchanged and raise the
                            // duplicate count.
                            if(all.ContainsKey(path))
                            {
                                if (all[path] == etag)
                                {
                                    if (duplicate.ContainsKey(path))
                                    {
                                        duplicate[path] += 1;
                                    }
                                    else
                                    {
                                        duplicate.Add(path, 1);
                                    }
                                }
                                else
                                {
                                    all[path] = etag;
                                }
                            }
                            else
                            {
                                all.Add(path, etag);
                            }
                        }
                    }
                }
                finally
                {
                    searchManager.Release(searcher);
                }
            }

            return all;
        }

        /// <summary>
        /// Iterates the hits of a search.
        /// </summary>
        /// <param name="searcher">Search.</param>
        /// <param name="hits">Result object.</param>
        /// <param name="cancelToken">Cancellation token.</param>
        /// <returns>A query result.</returns>
        private static IEnumerable<ISearchResult> SearchIterator(IndexSearcher searcher, TopDocs hits, CancellationToken cancelToken)
        {
            // Yields results in the score order of the hits, loading each stored document only
            // when the consumer asks for the next item; Search forces the whole sequence with
            // ToList while the searcher is held.
            foreach (var scoreDoc in hits.ScoreDocs)
            {
                cancelToken.ThrowIfCancellationRequested();

                // path, metadata
                var doc = searcher.Doc(scoreDoc.Doc);

                yield return GetResourcePath(doc);
            }
        }

        /// <summary>
        /// The result is MUST(scope) plus, when where elements exist, MUST(group). Inside the
        /// group, each clause's occur comes from its logical operator.
        /// </summary>
        private static BooleanQuery QueryBuilder(Analyzer analyzer, SearchParameters searchParams)
        {
            // collectionQuery is the outer query; booleanQuery holds only the scope clause and is
            // added to it as one required subquery.
            var collectionQuery = new BooleanQuery();
            var booleanQuery = new BooleanQuery();

            // Scope query to prevent unnessasary items from being scanned.
            ScopeQuery(booleanQuery, searchParams.FromElement);

            collectionQuery.Add(booleanQuery, Occur.MUST);

            // Without where elements the outer query holds the scope clause alone, so every
            // document inside the scope matches.
            if (searchParams.WhereElements.Count > 0)
            {
                // Lucene rules for this group: SHOULD clauses alone need at least one match, and
                // once any MUST clause is present, SHOULD clauses only raise the score. So
                // operators "or","or" need either condition, while "and","or" need the first and
                // only rank by the second. A group holding only MUST_NOT clauses matches nothing.
                var tempBooleanQuery = new BooleanQuery();

                foreach (var whereElement in searchParams.WhereElements)
                {
                    // Custom metadata
                    if (whereElement.PropertyName.StartsWith("meta.", StringComparison.OrdinalIgnoreCase))
                    {
                        // For meta. properties the literal's form picks the query. A value
                        // double.TryParse accepts becomes a double range; otherwise a value
                        // DateTime.TryParse accepts becomes a 14-digit long; otherwise it becomes
                        // an uppercased string match. Both parses use the current culture. The
                        // field name is the property name exactly as given, prefix and case
                        // included.
                        if (double.TryParse(whereElement.Literal, out var tempLiteralMetaDouble))
                        {
                            SearchByDoubleNumericField(tempBooleanQuery, GetOccur(whereElement.LogicalOperator), whereElement.PropertyName, whereElement.ComparisonOperator, tempLiteralMetaDouble);
                        }
                        else if (DateTime.TryParse(whereElement.Literal, out var tempLiteralMetaDate))
                        {
                            // Formatting as yyyyMMddHHmmss and parsing the digits gives a long
                            // whose numeric order follows time order, to the second;
                            // SearchByDateField does the same.
                            var literalAsLong = long.Parse(tempLiteralMetaDate.ToString(LuceneServiceCommon.DATEFORMAT_CONVERTABLE, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                            SearchByLongNumericField(tempBooleanQuery, GetOccur(whereElement.LogicalOperator), whereElement.PropertyName, whereElement.ComparisonOperator, literalAsLong);
                        }
                        else
                        {
                            SearchByStringField(tempBooleanQuery, GetOccur(whereElement.LogicalOperator), whereElement.PropertyName, whereElement.ComparisonOperator, whereElement.Literal.ToUpperIndexable());
                        }
                    }
                    else if (whereElement.PropertyName.Equals(SearchFields.ResourceType, StringComparison.OrdinalIgnoreCase))
                    {
                        SearchByResourceType(tempBooleanQuery, whereElement.Literal, whereElement.ComparisonOperator, GetOccur(whereElement.LogicalOperator));
                    }
                    else if (whereElement.PropertyName.Equals(SearchFields.IsReadOnly, StringComparison.OrdinalIgnoreCase) || whereElement.PropertyName.Equals(SearchFields.IsHidden, StringComparison.OrdinalIgnoreCase))
                    {
                    }
                    else if (whereElement.PropertyName.Equals(SearchFields.DisplayName, StringComparison.OrdinalIgnoreCase))
                    {
                        DisplayNameQuery(tempBooleanQuery, GetOccur(whereElement.LogicalOperator), whereElement.ComparisonOperator, whereElement.Literal.ToUpperIndexable());
                    }
                    else if (whereElement.PropertyName.Equals(SearchFields.GetContentType, StringComparison.OrdinalIgnoreCase))
                    {
                        // Content type is uppercased with the culture-dependent ToUpper rather
                        // than ToUpperIndexable.
                        SearchByStringField(tempBooleanQuery, GetOccur(whereElement.LogicalOperator), LuceneServiceCommon.FIELD_CONTENTTYPE, whereElement.ComparisonOperator, whereElement.Literal.ToUpper());
                    }
                    else if (whereElement.PropertyName.Equals(SearchFields.GetContentLength, StringComparison.OrdinalIgnoreCase))
                    {
                        // A literal that is not a whole number adds no clause, so the condition is
                        // dropped rather than rejected.
                        if (long.TryParse(whereElement.Literal, out var literalAsLong))
                        {
                            SearchByLongNumericField(tempBooleanQuery, GetOccur(whereElement.LogicalOperator), LuceneServiceCommon.FIELD_ContentSize, whereElement.ComparisonOperator, literalAsLong);
                        }
                    }
                    else if (whereElement.PropertyName.Equals(SearchFields.CreationDate, StringComparison.OrdinalIgnoreCase))
                    {
                        // A literal DateTime.TryParse rejects adds no clause; the last-modified
                        // branch below behaves the same way.
                        if (DateTime.TryParse(whereElement.Literal, out var literalAsDate))
                        {
                            SearchByDateField(tempBooleanQuery, GetOccur(whereElement.LogicalOperator), LuceneServiceCommon.FIELD_CREATION_TIME, whereElement.ComparisonOperator, literalAsDate);
                        }
                    }
                    else if (whereElement.PropertyName.Equals(SearchFields.GetLastModified, StringComparison.OrdinalIgnoreCase))
                    {
                        if (DateTime.TryParse(whereElement.Literal, out var literalAsDate))
                        {
                            SearchByDateField(tempBooleanQuery, GetOccur(whereElement.LogicalOperator), LuceneServiceCommon.FIELD_LAST_WRITE_TIME, whereElement.ComparisonOperator, literalAsDate);
                        }
                    }
                    else if (whereElement.PropertyName.Equals(SearchFields.Description, StringComparison.OrdinalIgnoreCase))
                    {
                        // Description goes through the query parser word by word, like full-text
                        // content, instead of an exact or range match.
                        PrepareContentQuery(analyzer, tempBooleanQuery, LuceneServiceCommon.FIELD_DESC, whereElement.Literal.ToUpperIndexable(), GetOccur(whereElement.LogicalOperator));
                    }
                    else if (whereElement.PropertyName.Equals(SearchFields.Owner, StringComparison.OrdinalIgnoreCase))
                    {
                        SearchByStringField(tempBooleanQuery, GetOccur(whereElement.LogicalOperator), LuceneServiceCommon.FIELD_OWNER, whereElement.ComparisonOperator, whereElement.Literal.ToUpperIndexable());
                    }
                    else if (whereElement.PropertyName.Length == 0 && whereElement.ComparisonOperator == ComparisonOperator.Contains)
                    {
                        // Full text search.
                        SearchByContent(analyzer, tempBooleanQuery, whereElement.Literal.ToUpperIndexable(), GetOccur(whereElement.LogicalOperator));
                    }
                }

                // Elements that add no clause are the isreadonly and ishidden ones, an empty
                // property name with any operator but Contains, and unknown property names. An
                // empty name with Contains becomes full-text search. If every element was skipped,
                // this group has no clauses, and an empty BooleanQuery matches no documents. Added
                // as MUST, it then empties the whole result.
                collectionQuery.Add(tempBooleanQuery, Occur.MUST);
            }

            return collectionQuery;
        }

        /// <summary>
        /// Maps "and" to MUST, "or" to SHOULD and "not" to MUST_NOT, ignoring case; null or any
        /// other text also gives SHOULD.
        /// </summary>
        private static Occur GetOccur(string log_op)
        {
            Occur occur;

            if ("and".Equals(log_op, StringComparison.OrdinalIgnoreCase))
            {
                occur = Occur.MUST;
            }
            else if ("or".Equals(log_op, StringComparison.OrdinalIgnoreCase))
            {
                occur = Occur.SHOULD;
            }
            else if ("not".Equals(log_op, StringComparison.OrdinalIgnoreCase))
            {
                occur = Occur.MUST_NOT;
            }
            else
            {
                occur = Occur.SHOULD;
            }

            return occur;
        }

        private static void SearchByResourceType(BooleanQuery booleanQuery, string searchTerm, ComparisonOperator comparisonOperator, Occur occur)
        {
            // An empty term or a bare "*" adds no clause, leaving resource type unfiltered.
            if (string.IsNullOrEmpty(searchTerm) || searchTerm.Equals("*", StringComparison.Ordinal))
            {
                return;
            }

            // document and file map to the type code "D", and collection and folder map to "F";
            // any other term is used exactly as given, without uppercasing.
            if (searchTerm.Equals("document", StringComparison.OrdinalIgnoreCase) || searchTerm.Equals("file", StringComparison.OrdinalIgnoreCase))
            {
                searchTerm = "D";
            }
            else if (searchTerm.Equals("collection", StringComparison.OrdinalIgnoreCase) || searchTerm.Equals("folder", StringComparison.OrdinalIgnoreCase))
            {
                searchTerm = "F";
            }

            if (comparisonOperator == ComparisonOperator.Equal && comparisonOperator == ComparisonOperator.Like)
            {
                throw new ArgumentOutOfRangeException(nameof(comparisonOperator), "unsupported comparison operator for Resource type.");
            }

            // The comparison operator does not shape the query: the clause added is an exact term
            // on the type field.
            Query termQuery = new Lucene.Net.Search.TermQuery(new Term(LuceneServiceCommon.FIELD_TYPE, searchTerm));
            booleanQuery.Add(termQuery, occur);
        }

        private static void SearchByStringField(BooleanQuery booleanQuery, Occur occur, string fieldName, ComparisonOperator comparisonOperator, string fieldvalue)
        {
            // Any '*' turns the value into a wildcard pattern and the comparison operator is
            // ignored, so "REP*" with GreaterThan still matches every term starting with REP.
            if (fieldvalue.IndexOf("*", StringComparison.Ordinal) > -1)
            {
                Query tempQuery = new WildcardQuery(new Term(fieldName, fieldvalue));
                booleanQuery.Add(tempQuery, occur);
                return;
            }

            // Without '*', only Equal and the four range operators add a clause; Like, Contains
            // and any other operator fall to default and add nothing.
            switch (comparisonOperator)
            {
                case ComparisonOperator.Equal:
                    {
                        Query tempQuery = new Lucene.Net.Search.TermQuery(new Term(fieldName, fieldvalue));
                        booleanQuery.Add(tempQuery, occur);
                        break;
                    }

                case ComparisonOperator.GreaterOrEqualTo:
                    // A null bound leaves that side open. Ranges compare terms as strings, so "10"
                    // sorts before "9".
                    booleanQuery.Add(TermRangeQuery.NewStringRange(fieldName, fieldvalue, null, true, false), occur);
                    break;
                case ComparisonOperator.GreaterThan:
                    booleanQuery.Add(TermRangeQuery.NewStringRange(fieldName, fieldvalue, null, false, false), occur);
                    break;
                case ComparisonOperator.LessOrEqualTo:
                    // With the lower bound null its inclusive flag has no effect; only
                    // includeUpper separates LessOrEqualTo from LessThan.
                    booleanQuery.Add(TermRangeQuery.NewStringRange(fieldName, null, fieldvalue, false, true), occur);
                    break;
                case ComparisonOperator.LessThan:
                    booleanQuery.Add(TermRangeQuery.NewStringRange(fieldName, null, fieldvalue, false, false), occur);
                    break;

                default:
                    break;
            }
        }

        private static void SearchByDateField(BooleanQuery booleanQuery, Occur occur, string fieldName, ComparisonOperator comparisonOperator, DateTime fieldvalue)
        {
            // The date becomes a 14-digit long, its yyyyMMddHHmmss digits read as a number.
            // Fractions of a second are dropped, and the DateTime is used without time-zone
            // conversion. Equal therefore matches only a value indexed for that same second in the
            // same form.
            var literalAsLong = long.Parse(fieldvalue.ToString(LuceneServiceCommon.DATEFORMAT_CONVERTABLE, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            SearchByLongNumericField(booleanQuery, occur, fieldName, comparisonOperator, literalAsLong);
        }

        private static void SearchByLongNumericField(BooleanQuery booleanQuery, Occur occur, string fieldName, ComparisonOperator comparisonOperator, long fieldvalue)
        {
            // Like is treated as Equal: both build an inclusive range whose lower and upper bounds
            // are the same value, matching exactly that number.
            switch (comparisonOperator)
            {
                case ComparisonOperator.Like:
                case ComparisonOperator.Equal:
                    booleanQuery.Add(NumericRangeQuery.NewInt64Range(fieldName, fieldvalue, fieldvalue, true, true), occur);
                    break;

                case ComparisonOperator.GreaterOrEqualTo:
                    // A null bound leaves that side unbounded; only the inclusive flag on the
                    // given bound matters.
                    booleanQuery.Add(NumericRangeQuery.NewInt64Range(fieldName, fieldvalue, null, true, false), occur);
                    break;
                case ComparisonOperator.GreaterThan:
                    booleanQuery.Add(NumericRangeQuery.NewInt64Range(fieldName, fieldvalue, null, false, false), occur);
                    break;
                case ComparisonOperator.LessOrEqualTo:
                    booleanQuery.Add(NumericRangeQuery.NewInt64Range(fieldName, null, fieldvalue, false, true), occur);
                    break;
                case ComparisonOperator.LessThan:
                    booleanQuery.Add(NumericRangeQuery.NewInt64Range(fieldName, null, fieldvalue, false, false), occur);
                    break;

                default:
                    // Any other operator, such as Contains, throws; called from Search, this
                    // reaches the caller as ApplicationException.
                    throw new ArgumentOutOfRangeException(nameof(comparisonOperator), "unsupported comparison operator for numeric type.");
            }
        }

        private static void SearchByDoubleNumericField(BooleanQuery booleanQuery, Occur occur, string fieldName, ComparisonOperator comparisonOperator, double fieldvalue)
        {
            switch (comparisonOperator)
            {
                case ComparisonOperator.Like:
                case ComparisonOperator.Equal:
                    // Equality is an inclusive range on a single double, so the stored value must
                    // be exactly the parsed double to match.
                    booleanQuery.Add(NumericRangeQuery.NewDoubleRange(fieldName, fieldvalue, fieldvalue, true, true), occur);
                    break;

                case ComparisonOperator.GreaterOrEqualTo:
                    booleanQuery.Add(NumericRangeQuery.NewDoubleRange(fieldName, fieldvalue, null, true, false), occur);
                    break;
                case ComparisonOperator.GreaterThan:
                    booleanQuery.Add(NumericRangeQuery.NewDoubleRange(fieldName, fieldvalue, null, false, false), occur);
                    break;
                case ComparisonOperator.LessOrEqualTo:
                    booleanQuery.Add(NumericRangeQuery.NewDoubleRange(fieldName, null, fieldvalue, false, true), occur);
                    break;
                case ComparisonOperator.LessThan:
                    booleanQuery.Add(NumericRangeQuery.NewDoubleRange(fieldName, null, fieldvalue, false, false), occur);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(comparisonOperator), "unsupported comparison operator for numeric type.");
            }
        }

        /// <summary>
        /// Without '*', Equal or Like gives an exact name term and range operators give string
        /// ranges; other operators add nothing. With '*', the value is a wildcard pattern on the
        /// name field.
        /// </summary>
        private static void DisplayNameQuery(BooleanQuery booleanQuery, Occur occur, ComparisonOperator comparisonOperator, string fieldValue)
        {
            // Only '*' switches to wildcard matching; a '?' without '*' stays part of an exact or
            // range term.
            var indexOfStartWildCardCharacter = fieldValue.IndexOf("*");

            if (indexOfStartWildCardCharacter == -1)
            {
                // Unlike SearchByStringField, Like here gives the same exact term as Equal.
                if (comparisonOperator == ComparisonOperator.Equal || comparisonOperator == ComparisonOperator.Like)
                {
                    Query tempQuery = new Lucene.Net.Search.TermQuery(new Term(LuceneServiceCommon.FIELD_NAME_UPPERCASE, fieldValue));
                    booleanQuery.Add(tempQuery, occur);
                }
                else if (comparisonOperator == ComparisonOperator.GreaterOrEqualTo)
                {
                    booleanQuery.Add(TermRangeQuery.NewStringRange(LuceneServiceCommon.FIELD_NAME_UPPERCASE, fieldValue, null, true, false), occur);
                }
                else if (comparisonOperator == ComparisonOperator.GreaterThan)
                {
                    booleanQuery.Add(TermRangeQuery.NewStringRange(LuceneServiceCommon.FIELD_NAME_UPPERCASE, fieldValue, null, false, false), occur);
                }
                else if (comparisonOperator == ComparisonOperator.LessOrEqualTo)
                {
                    booleanQuery.Add(TermRangeQuery.NewStringRange(LuceneServiceCommon.FIELD_NAME_UPPERCASE, null, fieldValue, false, true), occur);
                }
                else if (comparisonOperator == ComparisonOperator.LessThan)
                {
                    booleanQuery.Add(TermRangeQuery.NewStringRange(LuceneServiceCommon.FIELD_NAME_UPPERCASE, null, fieldValue, false, false), occur);
                }

                // Without '*' the method ends here; Contains and any other operator have added no
                // clause.
                return;
            }

            // The whole pattern is matched on the name field: a bare prefix part such as the "*"
            // of "*REPORT*" would otherwise match every name.
            Query wildCardQuery = new WildcardQuery(new Term(LuceneServiceCommon.FIELD_NAME_UPPERCASE, fieldValue));
            booleanQuery.Add(wildCardQuery, occur);
        }

        private static void ScopeQuery(BooleanQuery booleanQuery, FromElement fromElement)
        {
            // Depth must be non-null. With depth "infinity", a trailing '*' makes the scope a
            // prefix, matching every path under ScopeHref at any depth. With any other depth the
            // pattern has no '*' and matches only a path field equal to ScopeHref. A '?' inside
            // ScopeHref still acts as a one-character wildcard.
            string searchString = fromElement.ScopeHref;
            if (fromElement.Depth.Equals("infinity", StringComparison.OrdinalIgnoreCase))
            {
                searchString += "*";
            }

            // ToUpperIndexable leaves the appended '*' as it is, since char.ToUpper does not
            // change it.
            Query wildCardQuery = new WildcardQuery(new Term(LuceneServiceCommon.FIELD_PATH_UPPERCASE, searchString.ToUpperIndexable()));
            booleanQuery.Add(wildCardQuery, Occur.MUST);
        }

        private static void SearchByContent(Analyzer analyzer, BooleanQuery booleanQuery, string searchTerm, Occur occur)
        {
            PrepareContentQuery(analyzer, booleanQuery, LuceneServiceCommon.FIELD_CONTENT, searchTerm, occur);
        }

        private static void PrepareContentQuery(Analyzer analyzer, BooleanQuery booleanQuery, string fieldName, string searchTerm, Occur occur)
        {
            // A new classic parser per call, with fieldName as the default field, so bare words
            // search that field after the analyzer has processed them.
            var parser = new QueryParser(LuceneVersion.LUCENE_48, fieldName, analyzer);
            // Words split on spaces each become their own parsed clause with the same occur. For
            // example, "annual report" under "and" adds two MUST clauses, so both words must
            // match; under "or" it adds two SHOULD clauses.
            var singleTerms = searchTerm.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var term in singleTerms)
            {
                var query = term.ToUpper();

                // Removing '~' means no fuzzy or proximity operator reaches the parser; other
                // parser syntax in a word, such as '*', quotes or field:value, is still
                // interpreted.
                var parsedQuery = parser.Parse(query.Replace("~", ""));
                booleanQuery.Add(parsedQuery, occur);
            }
        }

        /// <summary>
        /// Converts a lucene document to a search result.
        /// </summary>
        /// <param name="doc">A lucene document./</param>
        /// <returns>A search result.</returns>
        private static ISearchResult GetResourcePath(Document doc)
        {
            // The type field must be present, since Equals is called on its value. The result
            // carries the stored full path and etag, and SearchResult turns a missing one into an
            // empty string.
            if (doc.Get(LuceneServiceCommon.FIELD_TYPE).Equals("F", StringComparison.OrdinalIgnoreCase))
            {
                return new SearchResult(doc.Get(LuceneServiceCommon.FULL_PATH), doc.Get(LuceneServiceCommon.FIELD_ETAG));
            }
            else
            {
                return new SearchResult(doc.Get(LuceneServiceCommon.FULL_PATH), doc.Get(LuceneServiceCommon.FIELD_ETAG));
            }
        }
    }
}
