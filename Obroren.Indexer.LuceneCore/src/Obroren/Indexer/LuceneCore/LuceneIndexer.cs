/*
 * Writes to and deletes from a Lucene index kept in a folder on disk. Adding turns each
 * IndexingDocument into a Lucene document with exact-match uppercase fields for parent path, name,
 * reversed name, type and metadata, plus one analyzed content field. Removal finds documents by
 * the same parent-path and name pair, and for folders also by a wildcard on the parent path. Each
 * public call opens its own IndexWriter, buffers all changes and commits once at the end, so the
 * uppercase transform used when indexing and when deleting must stay the same.
 */
using Obroren.SearchService.Abstractions;

using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;

using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Obroren.Indexer.LuceneCore
{
    internal static class LuceneIndexer
    {
        /// <summary>
        /// All documents are built before the writer is opened, so a build failure or a cancel in
        /// that loop leaves the index untouched and takes no write lock.
        /// </summary>
        public static void AddToIndex(ILogger logger, string indexDirectoryPath, List<IndexingDocument> indexingDocuments, CancellationToken cancelToken)
        {
            // create an index folder if it doesn't exists.
            DirectoryInfo luceneIndexDirInfo = new(indexDirectoryPath);
            if (!luceneIndexDirInfo.Exists)
            {
                // The folder is created first because FSDirectory.Open and the writer expect a
                // directory path.
                luceneIndexDirInfo.Create();
            }

            // List of lucene documents to be indexed
            List<Lucene.Net.Documents.Document> luceneDocuments = new();

            // Step 0: construct the lucene documents.
            foreach (IndexingDocument indexingDocument in indexingDocuments)
            {
                cancelToken.ThrowIfCancellationRequested();

                // Lucene document
                Lucene.Net.Documents.Document? luceneDoc = PrepareLuceneDocToIndex(indexingDocument);
                if (luceneDoc != null)
                {
                    luceneDocuments.Add(luceneDoc);
                    // This is logged once the document is built; the document reaches the index
                    // only at the Commit below.
                    logger.LogInformation("index added-> Path : " + indexingDocument.Path);
                }
            }

            // With no documents no writer is opened, so no index files are written, although the
            // folder above may already have been created.
            if (luceneDocuments.Count == 0)
            {
                return; // no update is required.
            }

            cancelToken.ThrowIfCancellationRequested();

            // Step 1: create index writer.
            using StandardAnalyzer analyzer = new(LuceneVersion.LUCENE_48);
            IndexWriterConfig indexWriterConfig = new(LuceneVersion.LUCENE_48, analyzer);
            FSDirectory luceneIndexDirectory = FSDirectory.Open(luceneIndexDirInfo);// lucene index folder. Note "FSDirectory.Open" will open appropriateDirectory implementation based on the underlying operating system.
            using IndexWriter indexWriter = new(luceneIndexDirectory, indexWriterConfig);

            // Step 2: index the lucene documents.
            foreach (Lucene.Net.Documents.Document luceneDoc in luceneDocuments)
            {
                // A cancel here drops the added documents and throws before the Commit below.
                if (cancelToken.IsCancellationRequested)
                {
                    // Rollback drops every document added since the last commit, so a cancel
                    // partway leaves the index as it was before this call.
                    indexWriter.Rollback();
                    cancelToken.ThrowIfCancellationRequested();
                }
                indexWriter.AddDocument(luceneDoc);
            }

            // Step3 : finalize
            indexWriter.Commit();
        }

        /// <summary>
        /// Each tuple holds an item path and whether its descendants go too. An empty list returns
        /// before a writer is opened. Deletions are buffered by the writer and committed together
        /// after the loop.
        /// </summary>
        public static void RemoveFromIndex(ILogger logger, string indexDirectoryPath, List<(string, bool)> removalList, CancellationToken cancelToken)
        {
            if (!removalList.Any())
            {
                return;
            }

            // 1 Create index writer.
            using StandardAnalyzer analyzer = new(LuceneVersion.LUCENE_48);
            IndexWriterConfig indexWriterConfig = new(LuceneVersion.LUCENE_48, analyzer);
            // The folder is not created here, so removal expects an index folder that AddToIndex
            // has already made.
            FSDirectory luceneIndexDirectory = FSDirectory.Open(new DirectoryInfo(indexDirectoryPath));// lucene index folder. Note "FSDirectory.Open" will open appropriateDirectory implementation based on the underlying operating system.
            using IndexWriter indexWriter = new(luceneIndexDirectory, indexWriterConfig);

            // 2 Start removal.
            foreach ((string itemPath, bool subItems) in removalList)
            {
                cancelToken.ThrowIfCancellationRequested();
                // A failure for one entry throws out of the loop before the Commit below.
                RemoveFromIndex(indexWriter, itemPath, subItems);
                logger.LogInformation($"index removed-> Path : {itemPath} Subitems:{subItems}");
            }

            // 3 Finalize.
            indexWriter.Commit();
        }

        private static void RemoveFromIndex(IndexWriter writer, string itemPath, bool subItems)
        {
            // The root has no parent and name pair to match, so a request for the root deletes
            // nothing, not even its descendants.
            if (itemPath is "/" or null)
                return;

            // Note : Lucene text phrase search may not be supported in this case. So let's do term searches.
            try
            {
                // The parent path and name are uppercased the same way PrepareLuceneDocToIndex
                // stores them, so the term queries match exactly. A null parent becomes the empty
                // string that is stored for top-level items.
                string parentPath = (ResourcePathHelper.GetParentPath(itemPath) ?? string.Empty).ToUpperIndexable();
                string itemName = ResourcePathHelper.GetResourceName(itemPath).ToUpperIndexable();

                BooleanQuery booleanQuery = new();
                TermQuery pathTermQuery = new(new Term(LuceneServiceCommon.FIELD_PATH_UPPERCASE, parentPath));
                TermQuery nameTermQuery = new(new Term(LuceneServiceCommon.FIELD_NAME_UPPERCASE, itemName));
                // Both clauses are MUST, so only documents matching both the parent and the name
                // are deleted, including any duplicates of that item.
                booleanQuery.Add(pathTermQuery, Occur.MUST);
                booleanQuery.Add(nameTermQuery, Occur.MUST);

                writer.DeleteDocuments(booleanQuery);
            }
            catch (Exception ex)
            {
                // The original exception goes into the message text only and is not kept as the
                // inner exception.
                throw new Exception("Error occurred while removing an item from the index. path:[" + itemPath + "]. Error :" + ex.Message + "\n" + ex.ToString());
            }

            // The subItems flag applies only to folder paths ending in "/"; for any other path it
            // is ignored.
            if (subItems && itemPath.EndsWith("/"))
            {
                RemoveSubItemsFromIndex(writer, itemPath);
            }
        }

        /// <summary>
        /// Removes sub items from the index.
        /// </summary>
        /// <param name="writer">Index writer object.</param>
        /// <param name="itemPath">Full path of the item whose sub items need to be removeed from the index.</param>
        private static void RemoveSubItemsFromIndex(IndexWriter writer, string itemPath)
        {
            try
            {
                // delete sub items.
                itemPath = itemPath.Replace(Path.DirectorySeparatorChar, '/'); // Lucene search path requires that the input path must employ '/' separator char.
                if (!itemPath.EndsWith("/", StringComparison.Ordinal))
                {
                    itemPath += "/";
                }
                itemPath += "*";
                BooleanQuery booleanQuery = new();
                WildcardQuery pathTermQuery = new(new Term(LuceneServiceCommon.FIELD_PATH_UPPERCASE, itemPath.ToUpperInvariant()));
                booleanQuery.Add(pathTermQuery, Occur.MUST);

                writer.DeleteDocuments(booleanQuery);
            }
            catch (Exception ex)
            {
                throw new Exception("Error occurred while removing sub items from the index. path:[" + itemPath + "]. Error :" + ex.Message + "\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Builds one Lucene document per item. StringFields are indexed as single untokenized
        /// terms for exact and wildcard matching, while TextFields are split by the
        /// StandardAnalyzer. Stored fields can be read back from search hits. Any failure is
        /// rethrown with the item path and the original exception as the inner exception.
        /// </summary>
        private static Lucene.Net.Documents.Document PrepareLuceneDocToIndex(IndexingDocument res)
        {
            try
            {
                // make a new, empty document
                Lucene.Net.Documents.Document luceneDoc = new();

                // path.
                string? parentPath = ResourcePathHelper.GetParentPath(res.Path);

                // path field
                luceneDoc.Add(new StoredField(LuceneServiceCommon.FULL_PATH, res.Path));

                // parent field
                luceneDoc.Add(new StringField(LuceneServiceCommon.FIELD_PATH_UPPERCASE, parentPath == null ? string.Empty : parentPath.ToUpperIndexable(), Field.Store.YES));

                // name 
                bool isCollection = ResourcePathHelper.IsCollectionPath(res.Path);
                string itemName = ResourcePathHelper.GetResourceName(res.Path).ToUpperIndexable();
                luceneDoc.Add(new StringField(LuceneServiceCommon.FIELD_NAME_UPPERCASE, itemName, Field.Store.YES));

                // reverse name, for wild card search and others.
                luceneDoc.Add(new StringField(LuceneServiceCommon.FIELD_NAME_UPPERCASE_REVERSE, new string(itemName.ToCharArray().Reverse().ToArray()), Field.Store.YES));

                // type
                luceneDoc.Add(new StringField(LuceneServiceCommon.FIELD_TYPE, isCollection ? "F" : "D", Field.Store.YES));

                // content type
                luceneDoc.Add(new StringField(LuceneServiceCommon.FIELD_CONTENTTYPE, res.MimeType.ToUpperIndexable(), Field.Store.NO));

                // creation time
                long time = long.Parse(res.CreationDate.ToString(LuceneServiceCommon.DATEFORMAT_CONVERTABLE, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                luceneDoc.Add(new Int64Field(LuceneServiceCommon.FIELD_CREATION_TIME, time, Field.Store.NO));

                // last write time
                long time1 = long.Parse(res.LastWriteDate.ToString(LuceneServiceCommon.DATEFORMAT_CONVERTABLE, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                luceneDoc.Add(new Int64Field(LuceneServiceCommon.FIELD_LAST_WRITE_TIME, time1, Field.Store.NO));

                // content length
                luceneDoc.Add(new Int64Field(LuceneServiceCommon.FIELD_ContentSize, isCollection ? 0 : res.ContentLength, Field.Store.YES));

                // Title
                string title = (res.Title ?? string.Empty).ToUpperIndexable();
                luceneDoc.Add(new StringField(LuceneServiceCommon.FIELD_TITLE, title, Field.Store.NO));

                // Owner
                string owner = (res.Owner ?? string.Empty).ToUpperIndexable();
                luceneDoc.Add(new StringField(LuceneServiceCommon.FIELD_OWNER, owner, Field.Store.NO));

                // Description.
                string description = (res.Description ?? string.Empty).ToUpperIndexable();
                // The description is a TextField, so unlike title and owner it can be matched by
                // single words.
                luceneDoc.Add(new TextField(LuceneServiceCommon.FIELD_DESC, description, Field.Store.YES));

                // meta data fields

                // fields : category.element.value
                // Note : store the value even though Full indexing is not done on it, so that it can we obtained from the search result and metadata can be presented in the search results.
                string metaDataStr = string.Empty;
                if (res.MetaDataCollection != null)
                {
                    foreach (string schemaName in res.MetaDataCollection.Keys)
                    {
                        Dictionary<string, object> metaData = res.MetaDataCollection[schemaName];
                        // Schema names, property names and values are also gathered into one
                        // string that goes into the content field, so metadata can be found by
                        // free-text search.
                        metaDataStr += " " + schemaName;
                        foreach (string propName in metaData.Keys)
                        {
                            string propValue = metaData[propName].ToString() ?? string.Empty;
                            metaDataStr += " " + propName + " " + propValue;

                            // Value types are tried in order: number, then date, then boolean,
                            // then plain text. For example a property "Pages" under schema "Doc"
                            // with value "12" becomes a DoubleField named "Doc.Pages" holding 12.
                            if (double.TryParse(propValue, out double numericValue))
                            {
                                luceneDoc.Add(new DoubleField(schemaName + "." + propName, numericValue, Field.Store.YES));
                            }
                            else if (DateTime.TryParse(propValue, out DateTime dateValue))
                            {
                                long time3 = long.Parse(dateValue.ToString(LuceneServiceCommon.DATEFORMAT_CONVERTABLE, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                                luceneDoc.Add(new Int64Field(schemaName + "." + propName, time3, Field.Store.YES));
                            }
                            else if (bool.TryParse(propValue, out bool boolValue))
                            {
                                luceneDoc.Add(new StringField(schemaName + "." + propName, boolValue.ToString().ToUpperIndexable(), Field.Store.YES));
                            }
                            else
                            {
                                luceneDoc.Add(new StringField(schemaName + "." + propName, propValue.ToUpperIndexable(), Field.Store.YES));
                            }
                        }
                    }
                }

                StringBuilder temp = new();
                _ = temp.Append(itemName); // full text index doesn't index content at index 0. But it is useful in searching and highlighting.
                _ = temp.Append(' ');
                // The content field holds each part first whole and then as its tokens, starting
                // with the name.
                _ = temp.Append(string.Join(" ", itemName.Tokenize()));

                if (!string.IsNullOrEmpty(title))
                {
                    _ = temp.Append(" " + title + " " + string.Join(" ", title.Tokenize()));
                }

                if (!string.IsNullOrEmpty(res.MimeType))
                {
                    _ = temp.Append(" " + res.MimeType.ToUpperIndexable() + " " + string.Join(" ", res.MimeType.ToUpperIndexable().Tokenize()));
                }

                if (!string.IsNullOrEmpty(description))
                {
                    _ = temp.Append(" " + description + " " + string.Join(" ", description.Tokenize()));
                }

                if (!string.IsNullOrEmpty(owner))
                {
                    _ = temp.Append(" " + owner + " " + string.Join(" ", owner.Tokenize()));
                }

                if (!string.IsNullOrEmpty(metaDataStr))
                {
                    _ = temp.Append(" " + metaDataStr + " " + string.Join(" ", metaDataStr.Tokenize()));
                }

                // Use ToUpperInvariant only for text content. TEXT FIELD with uppercase flag ON will automatically uses standard analyer which does lowercase match look ups.

                // actual content
                if (!string.IsNullOrEmpty(res.Content))
                {
                    // The body text goes last, after all the metadata.
                    _ = temp.Append(" " + res.Content.ToUpperIndexable());
                }

                // The StandardAnalyzer lowercases terms, so the content field is matched
                // regardless of case.
                luceneDoc.Add(new TextField(LuceneServiceCommon.FIELD_CONTENT, temp.ToString(), Field.Store.YES));

                // etag
                luceneDoc.Add(new StringField(LuceneServiceCommon.FIELD_ETAG, res.ETag ?? string.Empty, Field.Store.YES));

                return luceneDoc;
            }
            catch (Exception ex)
            {
                throw new Exception("Error occurred while preparing lucene document for indexing.\nError :" + ex.ToString() + "\n[" + res.Path + "]", ex);
            }
        }
    }
}
