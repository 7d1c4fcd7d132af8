/*
 * Turns resource records into Lucene documents and adds or deletes them through one IndexWriter,
 * which is opened in the constructor and held until disposal. AddToIndex builds a document with
 * PrepareLuceneDocToIndex and queues it on the writer. RemoveFromIndex deletes by parent folder
 * plus name, and for a path ending in a slash it also deletes every document whose parent path
 * lies under that folder. Adds and deletes reach readers opened afterward only once CommitChanges
 * runs, and Dispose releases the writer and the analyzer it was given.
 */
using Obroren.Abstractions;
using Obroren.Common;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using static Obroren.HelperLibrary.StringOperations;
using Directory = Lucene.Net.Store.Directory;

namespace Obroren.Indexer.LuceneCore
{
    internal class Indexer : IDisposable
    {
        private Directory _luceneIndexDirectory;
        private IndexWriter _writer;
        private Analyzer _analyzer;
        private IMimeTypes _mimeTypes;

        internal Indexer(Directory indexDirectory, Analyzer analyzer, IMimeTypes mimeTypes)
        {
            _luceneIndexDirectory = indexDirectory;
            _analyzer = analyzer;
            _mimeTypes = mimeTypes;
            // Uses the Lucene 4.8 compatibility level with default settings, so the writer opens
            // the index already in the directory or creates one if none exists.
            IndexWriterConfig conf = new IndexWriterConfig(LuceneVersion.LUCENE_48, _analyzer);
            // While open, the writer holds Lucene's write lock on the directory, so no second
            // writer can open that directory until this one is disposed.
            _writer = new IndexWriter(_luceneIndexDirectory, conf);
        }

        /// <summary>
        /// Adds and deletes are buffered in the writer; this call persists them so readers opened
        /// afterward see them.
        /// </summary>
        public void CommitChanges() => _writer.Commit();

        public void AddToIndex((ResourcePath ResourcePath, DateTime CreationTime, DateTime ModificationTime, string Title, string Desc, string Owner, long ContentSize) resource, Dictionary<string, Dictionary<string, object>> metaDataCollection, string content, string eTag)
        {
            // PrepareLuceneDocToIndex either returns a document or throws, so a failure stops here
            // before anything is queued.
            Document doc = PrepareLuceneDocToIndex(resource, metaDataCollection, content, eTag);
            if (doc is not null)
                _writer.AddDocument(doc);
        }

        public void RemoveFromIndex(string itemPath)
        {
            try
            {
                // A null path and the root path delete nothing; because these returns are inside
                // the try, the root is also never passed to RemoveSubItemsFromIndex.
                if (itemPath is null)
                    return;
                if (itemPath == "/")
                    return;
                // Example: "/docs/sub/" trims to "/docs/sub", giving folder "/docs/" and name
                // "sub"; "/docs/a.txt" gives "/docs/" and "a.txt". GetDirectoryName may return the
                // platform separator, so it is turned back into slashes and given a trailing
                // slash.
                string trimmedPath = itemPath.TrimEnd('/');
                string folderPath = (Path.GetDirectoryName(trimmedPath) ?? "/").Replace(Path.DirectorySeparatorChar, '/');
                if (!folderPath.EndsWith("/", StringComparison.Ordinal))
                    folderPath += "/";
                string resourceName = Path.GetFileName(trimmedPath);
                BooleanQuery bq = new BooleanQuery();
                // Both terms must match, so only the entry with that exact parent and name is
                // deleted; values are uppercased to compare against the uppercase fields, which
                // are indexed as single untokenized terms.
                Query qry = new TermQuery(new Term(LuceneServiceCommon.FIELD_PATH_UPPERCASE, folderPath.ToUpperInvariant()));
                Query qry2 = new TermQuery(new Term(LuceneServiceCommon.FIELD_NAME_UPPERCASE, resourceName.ToUpperInvariant()));
                bq.Add(qry, Occur.MUST);
                bq.Add(qry2, Occur.MUST);
                _writer.DeleteDocuments(bq);
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception whose message carries the path and
                // the original exception's text.
                throw new Exception("Error occurred while removing an item from the index. path:[" + itemPath + "]. Error :" + ex.Message + "\n" + ex.ToString());
            }
            if (itemPath.EndsWith("/"))
            {
                //It is container, hence also remove all its sub items from Lucene
                RemoveSubItemsFromIndex(itemPath);
            }
        }

        private void RemoveSubItemsFromIndex(string itemPath)
        {
            try
            {
                itemPath = itemPath.Replace(Path.DirectorySeparatorChar, '/');
                if (!itemPath.EndsWith("/", StringComparison.Ordinal))
                {
                    itemPath += "/";
                }
                itemPath += "*";
                BooleanQuery bq = new BooleanQuery();
                // Each document stores its full parent folder, so a prefix match on that field
                // covers descendants at any depth, not only direct children.
                Query qry = new WildcardQuery(new Term(LuceneServiceCommon.FIELD_PATH_UPPERCASE, itemPath.ToUpperInvariant()));
                bq.Add(qry, Occur.MUST);
                _writer.DeleteDocuments(bq);
            }
            catch (Exception ex)
            {
                throw new Exception("Error occurred while removing sub items from the index. path:[" + itemPath + "]. Error :" + ex.Message + "\n" + ex.ToString());
            }
        }

        private Document PrepareLuceneDocToIndex((ResourcePath ResourcePath, DateTime CreationTime, DateTime ModificationTime, string Title, string Desc, string Owner, long ContentSize) res, Dictionary<string, Dictionary<string, object>> metaDataCollection, string content, string eTag)
        {
            try
            {
                Document doc = new();

                ContainerPath parentPath = res.ResourcePath.ParentPath();

                // Stored but not indexed, so the full path can be read back from a hit but cannot
                // be searched on.
                doc.Add(new StoredField(LuceneServiceCommon.FULL_PATH, res.ResourcePath.Value));

                //Index parent folder path field
                doc.Add(new StringField(LuceneServiceCommon.FIELD_PATH_UPPERCASE, parentPath is null ? string.Empty : parentPath.Value.ToUpperIndexable(), Field.Store.YES));

                //Index resource name field (which is the last path element of full path)
                string resourceName = res.ResourcePath.ResourceName().ToUpperIndexable();

                // StringField indexes the whole value as one term, so name and parent path support
                // exact or wildcard matching but not word search.
                doc.Add(new StringField(LuceneServiceCommon.FIELD_NAME_UPPERCASE, resourceName, Field.Store.YES));
                // Reversed copy of the name, e.g. "REPORT.PDF" becomes "FDP.TROPER", so the end of
                // a name can be matched against the start of this field.
                doc.Add(new StringField(LuceneServiceCommon.FIELD_NAME_UPPERCASE_REVERSE, new string(resourceName.ToCharArray().Reverse().ToArray()), Field.Store.YES));

                //Index resource is folder or document
                doc.Add(new StringField(LuceneServiceCommon.FIELD_TYPE, res.ResourcePath.IsCollectionPath() ? "F" : "D", Field.Store.NO));

                //Index resource content type
                string contentType = res.ResourcePath.IsCollectionPath()
                    ? string.Empty
                    : _mimeTypes.GetMimeType(new EntryPath(res.ResourcePath.Value).GetExtension()).ToUpperInvariant();
                // Folders get an empty content type; documents get the MIME type for their
                // extension, uppercased.
                doc.Add(new StringField(LuceneServiceCommon.FIELD_CONTENTTYPE, contentType, Field.Store.NO));

                //Index creation time
                long creationTimeMs = long.Parse(res.CreationTime.ToString(LuceneServiceCommon.DATEFORMAT_CONVERTABLE, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                // The time is formatted with DATEFORMAT_CONVERTABLE and parsed as a long, so that
                // format must yield digits only, otherwise long.Parse throws and the whole
                // document fails.
                doc.Add(new Int64Field(LuceneServiceCommon.FIELD_CREATION_TIME, creationTimeMs, Field.Store.NO));

                //Index last update time
                long lastUpdateTimeMs = long.Parse(res.ModificationTime.ToString(LuceneServiceCommon.DATEFORMAT_CONVERTABLE, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                doc.Add(new Int64Field(LuceneServiceCommon.FIELD_LAST_WRITE_TIME, lastUpdateTimeMs, Field.Store.NO));

                // Folders always record size zero, whatever ContentSize holds.
                doc.Add(new Int64Field(LuceneServiceCommon.FIELD_ContentSize, res.ResourcePath.IsCollectionPath() ? 0 : res.ContentSize, Field.Store.YES));

                //Index built in resource properties: Title 
                string title = (res.Title ?? string.Empty).ToUpperIndexable();
                // Title and owner are single exact terms and are not stored; the description below
                // is a tokenized TextField and is stored.
                doc.Add(new StringField(LuceneServiceCommon.FIELD_TITLE, title, Field.Store.NO));

                //Index built in resource properties: Owner
                string owner = (res.Owner ?? string.Empty).ToUpperIndexable();
                doc.Add(new StringField(LuceneServiceCommon.FIELD_OWNER, owner, Field.Store.NO));

                //Index built in resource properties: description
                string description = (res.Desc ?? string.Empty).ToUpperIndexable();
                doc.Add(new TextField(LuceneServiceCommon.FIELD_DESC, description, Field.Store.YES));

                //Add custom properties ,  we will index all the custom properties of all the clients
                string customPropertiesStrValues = string.Empty;
                // Each client's properties are indexed under fields named clientId.propKey, and
                // the client ids, keys and values are also collected into one string for the
                // content field.
                if (metaDataCollection is not null)
                {
                    foreach (var clientId in metaDataCollection.Keys)
                    {
                        Dictionary<string, object> propCollection = metaDataCollection[clientId];
                        customPropertiesStrValues += " " + clientId; // concatenating the keys forward search
                        foreach (string propKey in propCollection.Keys)
                        {
                            // A null property value makes ToString throw, which fails the whole
                            // document.
                            string propValStr = propCollection[propKey].ToString();
                            customPropertiesStrValues += " " + propKey + " " + propValStr; // concatenating keys and props values for full text search

                            //Check if it is number
                            if (double.TryParse(propValStr, out double propNumVal))
                            {
                                doc.Add(new DoubleField(clientId + "." + propKey, propNumVal, Field.Store.YES));
                            }

                            //Check if it is date
                            if (DateTime.TryParse(propValStr, out DateTime propDateVal))
                            {
                                // Dates use the same digit format as the creation and update
                                // times, so all of them compare as plain longs.
                                var propDateValLng = long.Parse(propDateVal.ToString(LuceneServiceCommon.DATEFORMAT_CONVERTABLE, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                                doc.Add(new Int64Field(clientId + "." + propKey, propDateValLng, Field.Store.YES));
                            }
                            else
                            {
                                doc.Add(new StringField(clientId + "." + propKey, propValStr.ToUpperIndexable(), Field.Store.YES));
                            }
                        }
                    }
                }

                //Index resource content
                content = resourceName + " " + string.Join(" ", Tokenize(resourceName))
                    + (!string.IsNullOrEmpty(title) ? " " + title + " " + string.Join(" ", Tokenize(title)) : string.Empty)
                    + (!string.IsNullOrEmpty(contentType) ? " " + contentType + " " + string.Join(" ", Tokenize(contentType)) : string.Empty)
                    + (!string.IsNullOrEmpty(description) ? " " + description + " " + string.Join(" ", Tokenize(description)) : string.Empty)
                    + (!string.IsNullOrEmpty(owner) ? " " + owner + " " + string.Join(" ", Tokenize(owner)) : string.Empty)
                    + (!string.IsNullOrEmpty(customPropertiesStrValues) ? " " + customPropertiesStrValues + " " + string.Join(" ", Tokenize(customPropertiesStrValues)) : string.Empty)
                    + (content ?? string.Empty).ToUpperIndexable();
                // The content field joins the name, title, content type, description, owner and
                // custom property text, each followed by its Tokenize output, then the uppercased
                // caller content; it is analyzed as free text and stored.
                doc.Add(new TextField(LuceneServiceCommon.FIELD_CONTENT, content, Field.Store.YES));

                // A null eTag becomes empty; the field is not stored, so it can be searched but
                // not read back.
                doc.Add(new StringField(LuceneServiceCommon.FIELD_ETAG, (eTag ?? string.Empty).ToUpperInvariant(), Field.Store.NO));
                return doc;
            }
            catch (Exception ex)
            {
                // Wraps the failure with the resource path in the message and keeps the original
                // as the inner exception.
                throw new Exception("Error occurred while preparing lucene document for indexing.\nError :" + ex.Message + "\n[" + res.ResourcePath?.ToString() + "]", ex);
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Dispose(false) releases nothing, so the writer and analyzer are closed only by an
        /// explicit Dispose.
        /// </summary>
        ~Indexer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the analyzer it was handed as well as the writer, so any other holder of that
        /// analyzer must not use it afterward.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_analyzer is not null)
                    _analyzer.Dispose();
                if (_writer is not null)
                    _writer.Dispose();
            }
        }
        #endregion
    }
}
