/*
 * Renders preview files in the background for content that was newly added or given a new version.
 * The constructor registers a "preview" queue on the shared ActionQueue that receives only
 * AddNewContent and NewContentVersion actions. Each ExecuteAsync pass takes items off that queue.
 * For every configured output type, an item is rendered only if the conversion service supports
 * its source extension, the cache has no copy yet and the file is under the size limit. Rendering
 * runs as an admin user and the result is written to IPreviewCacheStorage. Settings come from
 * DefaultSettings until SettingsChanged replaces them.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Functional;
using Obroren.HelperLibrary;
using Obroren.Library.Preview;
using Obroren.PlugIns;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Obroren.Library.PreviewRendererService
{
    public class PreviewRenderService : IBackgroundService, IPlugIn
    {
        private readonly IContentConversionService _contentConversionService;
        private readonly IRepoServiceContainer _repoServiceContainer;
        private readonly ILogger _logger;
        private readonly ActionQueue _actionQue;
        /// <summary>
        /// Built in the constructor from the admin account name and the admin group role; every
        /// render runs as this user.
        /// </summary>
        private readonly IUserInfo _operationUser;
        /// <summary>
        /// Set for the length of one ExecuteAsync pass, so a pass that starts while another is
        /// active returns at once; it is reset on normal exit and in both catch blocks.
        /// </summary>
        private bool _isBusy = false;
        private readonly IPreviewCacheStorage _previewCacheStorage;
        /// <summary>
        /// Caps render attempts per pass, not dequeued items: entries skipped for type, size or an
        /// existing cache entry do not count, so one pass can take more than 100 items off the
        /// queue.
        /// </summary>
        private const int MaxConversionInSingleBatch = 100;
        /// <summary>
        /// Zero means not read yet. It is filled from the plug-in settings of the first convertible
        /// item's source/output pair, then reused for every later item and type while the service
        /// lives.
        /// </summary>
        private long _maxFileLength = 0;
        Dictionary<string, object> _settings;

        public string Title => "Preview Rendering Service";

        
        /// <summary>
        /// Describes a single string property, Renderers, the same key ExecuteAsync reads.
        /// </summary>
        public string SettingsJsonSchema =>
            "\r\n{\r\n  \"schema\": {\r\n\t\"title\": \"Preview Settings\",\r\n\t\"type\":\"object\",\r\n    \"properties\": {\r\n      \"Renderers\": {\r\n        \"type\": \"string\",\r\n        \"title\": \"{{comma delimited file types pdf,jpg}}\"\r\n      }\r\n    }\r\n  }\r\n}\r\n";

        /// <summary>
        /// Output types are comma separated; "pdf,tmb.jpg" yields the two types "pdf" and
        /// "tmb.jpg".
        /// </summary>
        public Dictionary<string, object> DefaultSettings { get; } = new()
        {
                { "Renderers", "pdf,tmb.jpg" }
        };



        public PreviewRenderService (IContentConversionService contentConversionService,
            IRepoServiceContainer repoServiceContainer,
            ILogger<IBackgroundService> logger, ActionQueue actionQueue, IPreviewCacheStorage previewCacheStorage,
            IAuthorizationSettings authorizationSettings)

        {
            _settings = DefaultSettings;
            _operationUser = new UserInfo(authorizationSettings.AdminAccountName, true,
                new List<RoleId>() { new RoleId(authorizationSettings.AdminGroupName) }, new Dictionary<string, string>());

            _logger = logger;
            _previewCacheStorage = previewCacheStorage; 
            _actionQue = actionQueue;
            _actionQue.CreateServiceQue("preview", new HashSet<UserAction>()
            {
                    UserAction.AddNewContent,
                    UserAction.NewContentVersion
            });
            _contentConversionService = contentConversionService;
            _repoServiceContainer = repoServiceContainer;

        }

        void IBackgroundService.SettingsChanged(Dictionary<string, object> keyValues)
        {
            // The dictionary is replaced whole; one without Renderers leaves the type list empty,
            // so later passes dequeue items and render nothing.
            _settings = keyValues;
        }

        public async Task ExecuteAsync(System.Threading.CancellationToken cancelToken)
        {
          
            try
            {
                // This return leaves the flag alone, since the pass already running owns it.
                if (_isBusy)
                {
                    _logger.LogInformation("Preview process is busy.. wait to finish");
                    return;
                }

                _isBusy = true;
                if (cancelToken.IsCancellationRequested)
                {
                    _logger.LogInformation("Indexer process has been successfully ended.");
                }

                var previewTypes = new List<string>();
                if (_settings.ContainsKey("Renderers"))
                {
                    // Example: " PDF, ,tmb.jpg" becomes ["pdf", "tmb.jpg"]; entries are trimmed,
                    // empties dropped and the rest lowercased.
                    IEnumerable<string> rederes =
                        (Convert.ToString(_settings["Renderers"]) ?? string.Empty)
                        .Split(',', StringSplitOptions.TrimEntries)
                        .Where(ext => ext.Length > 0)
                        .Select(ext => ext.ToLowerInvariant());
                    previewTypes.AddRange(rederes);
                }

                var conversionCount = 0; 
                while (conversionCount < MaxConversionInSingleBatch && _actionQue.QueueCount("preview") > 0 && !cancelToken.IsCancellationRequested)
                {
                    var currentItem = _actionQue.Dequeue("preview");
                    // The property pattern also rejects a null item; collections are dropped
                    // without rendering.
                    if (currentItem is { IsCollection: false })
                    {
                        var srcExt = ((EntryPath)currentItem.Path).GetExtension();
                        // The dot is stripped, so ".docx" and "docx" both become "docx" before the
                        // conversion-type lookup.
                        if (srcExt.StartsWith(".")) srcExt = srcExt[1..];
                        // Entries with no extension or zero length leave the queue for good;
                        // nothing puts them back.
                        if (srcExt.Length == 0 || currentItem.ContentLength == 0) continue;
                        foreach (var outputType in previewTypes)
                        {
                            if (!_contentConversionService.GetTypesByOutput(outputType).Contains(srcExt)) continue;
                            if (_maxFileLength == 0)
                            {
                                _maxFileLength = GetMaxFileSize((Dictionary<string, object>)_contentConversionService.GetPlugInSettings(srcExt, outputType));
                            }

                            // A type already cached for this Id and version is skipped, so a
                            // repeated action for the same version renders nothing new.
                            if (_previewCacheStorage.IsExists(currentItem.Id, currentItem.VersionNumber ) .Contains(outputType)) continue;
                            {
                                // The limit is exclusive: under the 5 MB default, a file of
                                // 5,242,880 bytes or more is skipped with a warning.
                                if (currentItem.ContentLength >= _maxFileLength)
                                {
                                    _logger.LogWarning($"Preview Warning: {currentItem.Path.Value} => {outputType} file size {currentItem.ContentLength} , max file size exceeded {_maxFileLength} bytes;");
                                    continue;
                                }
                                // Counted before rendering, so a failed render also uses up the
                                // batch quota.
                                conversionCount++;
                                // On success the content is written to the cache under Id, version
                                // and output type. On failure it is only logged, so the item is
                                // not tried again.
                                await (await Preview.PreviewRender.RenderAsync(_operationUser,
                                        _contentConversionService, _repoServiceContainer.GetRepoService(currentItem.Path).GetContentOperation,
                                        (EntryPath)currentItem.Path, outputType))
                                    .MatchAsync(async content =>
                                        {
                                            await _previewCacheStorage.WriteAsync(currentItem.Id,
                                                currentItem.VersionNumber, outputType, content);
                                            _logger.LogInformation(outputType + " Preview Created : " + currentItem.Path.Value);
                                        }, ex =>
                                        {
                                            switch (ex)
                                            {
                                                // Known application and plug-in exceptions are
                                                // logged as errors; any other exception is logged as
                                                // critical with its full text.
                                                case ObrorenException or PlugInException:
                                                    _logger.LogError(
                                                        $"{outputType} Preview creation Failed:{currentItem.Path.Value} Error: {ex.Message}");
                                                    break;
                                                default:
                                                    _logger.LogCritical(
                                                        $"{outputType} Preview creation failed with critical exception: {currentItem.Path.Value} Exception: {ex}"
                                                    );
                                                    break;
                                            }
                                            return Task.CompletedTask;
                                        }
                                    );

                            }
                        }
                    }
                }

                // Reached when the batch limit is hit, the queue is empty or cancellation is
                // requested.
                _isBusy = false;
            }
            catch (System.Threading.ThreadStateException ex)
            {
                _logger.LogError(ex, "Preview creation thread state exception.");
                _isBusy = false;
            }
            catch (Exception ex)
            {
                // Any exception ends the rest of the pass; the item in progress has already been
                // dequeued.
                _logger.LogError(ex, "Preview creation while processing index que.");
                _isBusy = false;

            }
        }

        /// <summary>
        /// MaxFileSize is read as whole megabytes and accepted only from 1 to 24, with "5" passed
        /// as the fallback. For example "10" gives 10 × 1024 × 1024 = 10,485,760 bytes, while "30",
        /// "0" or a non-number gives 5,242,880 bytes.
        /// </summary>
        private long GetMaxFileSize(Dictionary<string,object> settings)
        {
            if (int.TryParse(settings.GetDictValue("MaxFileSize", "5"), out int maxFileLength) &&
                maxFileLength > 0 && maxFileLength < 25)
            {
                return ((long)maxFileLength) * 1024L *1024L;
            }

            return 5L *1024L *1024L;
        }
    }
}
