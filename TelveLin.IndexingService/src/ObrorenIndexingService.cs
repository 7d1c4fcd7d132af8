/*
 * Connects a search indexing engine to the library's action queue and storage. The constructor
 * registers two named queues on the shared ActionQueue. One collects actions that need a resource
 * reindexed, and the other collects moves whose old entry must be removed. It then builds a Lucene
 * indexer and searcher and hands them to an IndexerService along with three callbacks. Once the
 * background host calls ExecuteAsync, the engine pulls paths through the two dequeue callbacks and
 * asks CreateDocToIndexAsync to build each document from storage properties, metadata and, for
 * files, extracted text. The queue names used here must match the names passed to Dequeue.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Obroren.Abstractions;
using Obroren.Base;
using static Obroren.Base.Constants;
using Obroren.Common;
using Obroren.Indexer.LuceneCore;
using Obroren.Library.Indexing;
using Obroren.SearchService.Abstractions;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Obroren.PlugIns;
using Microsoft.Extensions.Logging;

namespace TelveLin.IndexingService
{
    public class ObrorenIndexingService :  IPlugIn,  IBackgroundService
    {
        private readonly IIndexingService _indexingService;
        private readonly IStorageService _storageServiceContainer;
        private readonly ISettingStore _settingStore;
        private readonly TextExtractorService _textExtractorService;
        /// <summary>
        /// Shared with other services. The queue names registered on it in the constructor are the
        /// same strings read back in the dequeue methods.
        /// </summary>
        private  ActionQueue _actionQueue;
     

        /// <summary>
        /// Starts as the same dictionary instance as DefaultSettings, and SettingsChanged replaces
        /// it wholesale.
        /// </summary>
        private Dictionary<string, object> _settings;
        #region  plugin init contracts
        public string Title => "Indexing Service";
      
        public Dictionary<string, object> DefaultSettings { get; }

        public string SettingsJsonSchema { get; }
        public  ObrorenIndexingService(ISettingStore settingStore, IStorageService storageServiceContainer, ILoggerFactory  loggerFactory, ActionQueue actionQueue)
        {
            SettingsJsonSchema = string.Empty;
            DefaultSettings = new Dictionary<string, object>();
            _settings = DefaultSettings;

            _settingStore = settingStore;
            _actionQueue = actionQueue;
            // Content, property, label and access changes, as well as hard deletes and removals,
            // all go to the "indexing" queue. For a deleted resource, CreateDocToIndexAsync later
            // hits NotFound and returns null.
            var indexingActions = new HashSet<UserAction> { UserAction.ResourceCreated, UserAction.ResourceModified, UserAction.PropertyAdded, UserAction.PropertyModified, UserAction.PropertyRemoved, UserAction.LabelCreated, UserAction.LabelRemoved, UserAction.LabelUpdated, UserAction.ResourceHardDeleted, UserAction.ResourceRemoved, UserAction.AccessChanged };
            _actionQueue.CreateServiceQue("indexing", indexingActions);
            // Only ResourceMoved is routed to removal, so the engine receives the path to drop
            // from the index.
            var indexRemovalActions = new HashSet<UserAction> { UserAction.ResourceMoved };
            _actionQueue.CreateServiceQue("indexing-removal", indexRemovalActions);

            _storageServiceContainer = storageServiceContainer;
            var config = new IndexerConfiguration(new DcDirectoryHelper(_settingStore.StartupSettings.IndexLocation));
           
            IContentIndexer indexer = new LuceneContentIndexer();
            IContentSearcher searcher = new LuceneContentSearcher();

            var textExtractLogger = loggerFactory.CreateLogger("TextExtractionLogger");
            // The storage read method is passed as a delegate so the extractor can load file bytes
            // itself, and its plugins are looked up under the configured plugin location.
            _textExtractorService = new TextExtractorService(_settingStore, textExtractLogger, _storageServiceContainer.ReadResourceContentAsync, _settingStore.StartupSettings.PlugInsLocation);
           
            var indexingServiceLogger = loggerFactory.CreateLogger<IIndexingService>();

            // The engine owns the indexing loop but calls back into this class for queue access
            // and document building.
            _indexingService = new IndexerService(indexer, searcher, config,
                                                    DequeueResourceForIndex, DequeueResourceForRemoval,
                                                   CreateDocToIndexAsync, indexingServiceLogger);
        }

        public  void SettingsChanged(Dictionary<string, object> keyValues)
        {
            _settings = keyValues;
        }
        #endregion

        #region background task contract implementation
        /// <summary>
        /// Explicit implementation, so it is reachable only through IBackgroundService. The
        /// cancellation token is passed straight to the engine loop.
        /// </summary>
        Task IBackgroundService.ExecuteAsync(CancellationToken cancelToken)
        {
            return _indexingService.ExecuteIndexerAsync(cancelToken);
        }

        /// <summary>
        /// Returns null when the "indexing" queue yields nothing. Otherwise returns path, ETag and
        /// content checksum, with the path asserted non-null.
        /// </summary>
        private (string path, string eTag, string checkSum)? DequeueResourceForIndex()
        {
            var resourceInfo = _actionQueue.Dequeue("indexing");
            if (resourceInfo != null)
            {
                return (resourceInfo.Path.Value!, resourceInfo.ETag, resourceInfo.ContentCheckSum);
            }
            return null;
        }
        private  string? DequeueResourceForRemoval()
        {
            // The null-conditional yields null both when the queue is empty and when the dequeued
            // item's path value is null.
            return _actionQueue.Dequeue("indexing-removal")?.Path.Value;
        }


        /// <summary>
        /// this returns an indexing information. this method is called from indexing engine. Indexing engine doesn't
        /// know how to read the access rights, user shared list, content. This method executes in the context of the
        /// library.
        /// </summary>
        private async Task<IndexingDocument?> CreateDocToIndexAsync(string path, string eTag)
        {
            try
            {
                // Empty paths and the root "/" never produce a document.
                if (string.IsNullOrEmpty(path)) return null;

                if (path == "/") return null;

                var resourcePath =  ResourcePath.Create(path);

                // Anything under the search exclusion special folder yields no document, so its
                // contents are not sent for indexing.
                if (resourcePath.IsSubResourceOf(SpecialFolderNames.SearchExclusionList))
                    return null;

                // Collection paths are looked up as ContainerPath and built as folders. Everything
                // else is treated as a file EntryPath.
                if (resourcePath.IsCollectionPath)
                {
                    var folder = await _storageServiceContainer.GetResourceInfoAsync(new ContainerPath(resourcePath!.Value!));
                    if (folder.IsSuccess)
                    {
                        return await CreateIndexingFolder(folder.ValueOrThrow());
                    }
                    return null;
                }

                var entryPath = new EntryPath(resourcePath.Value!);

                var fileResource = await _storageServiceContainer.GetResourceInfoAsync(entryPath);

                if (fileResource.IsSuccess)
                {
                    return await CreateIndexingDocument(fileResource.ValueOrThrow());
                }

                return null;
            }
            catch (ObrorenException ex)
            {
                // Missing or inaccessible resources turn into null so the engine can continue. Any
                // other status code, or any other exception type, propagates.
                if (ex.HttpStatusCode == System.Net.HttpStatusCode.NotFound || ex.HttpStatusCode == System.Net.HttpStatusCode.Forbidden)
                { /*eat it, we throw this when document or colleciton is missing or can't be accessed*/
                    return null;
                }

                throw;
            }
        }

        #endregion




        /// <summary>
        /// Title, description and owner each default to an empty string when the property is
        /// absent. The document also carries all metadata, extracted text, a MIME type looked up
        /// from the extension, and the ETag.
        /// </summary>
        private async Task<IndexingDocument> CreateIndexingDocument(IResourceInfo resourceInfo)
        {
             

            string? docDescription;
            var docContent = "";
            var docTitle = (await _storageServiceContainer.GetPropertyValueAsync(resourceInfo.Path, PropertyNames.Title)) ?? string.Empty;
            docDescription = (await _storageServiceContainer.GetPropertyValueAsync(resourceInfo.Path, PropertyNames.Description)) ?? string.Empty;

            string? docOwner = (await _storageServiceContainer.GetPropertyValueAsync(resourceInfo.Path, PropertyNames.Owner)) ?? string.Empty;

            var docMetaDataCollection = await _storageServiceContainer.GetAllMetaAsync(resourceInfo.Path);
            // A zero-length file skips the storage read and plugin call entirely and is indexed
            // with empty content.
            if (resourceInfo.ContentLength == 0)
            {
                docContent = string.Empty;
            }
            else
            {
                docContent = await _textExtractorService.GetContentAsync((EntryPath)resourceInfo.Path);
            }


            // The path is cast to EntryPath so its extension can be looked up in the setting
            // store's MIME table.
            var mimeType = this._settingStore.MimeTypes.GetMimeType(((EntryPath)resourceInfo.Path).GetExtension()); 
            return new IndexingDocument(resourceInfo.Path.Value!, resourceInfo.CreationDate, resourceInfo.LastWriteDate, docTitle, docDescription!, docOwner!, resourceInfo.ContentLength, docMetaDataCollection!, docContent!, mimeType!, resourceInfo.ETag);
        }

        /// <summary>
        /// Folders get the same title, description, owner and metadata as files, but with length 0,
        /// empty content and an empty MIME type.
        /// </summary>
        private async Task<IndexingDocument?> CreateIndexingFolder(IResourceInfo resourceInfo)
        {
            string? docDescription;
            var folderTitle = (await _storageServiceContainer.GetPropertyValueAsync(resourceInfo.Path, PropertyNames.Title)) ?? string.Empty;
            docDescription = (await _storageServiceContainer.GetPropertyValueAsync(resourceInfo.Path, PropertyNames.Description)) ?? string.Empty;
            string? folderOwner = (await _storageServiceContainer.GetPropertyValueAsync(resourceInfo.Path, PropertyNames.Owner)) ?? string.Empty;
            var docMetaDataCollection = await _storageServiceContainer.GetAllMetaAsync(resourceInfo.Path);

            return new IndexingDocument(resourceInfo.Path.Value!, resourceInfo.CreationDate, resourceInfo.LastWriteDate, folderTitle, docDescription!, folderOwner!, 0, docMetaDataCollection!, String.Empty,  String.Empty, resourceInfo.ETag);
        }

    }
}
