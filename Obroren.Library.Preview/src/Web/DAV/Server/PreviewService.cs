/*
 * Handles the PREVIEW WebDAV method and pre-renders previews in the background. Requests go to
 * PreviewDownloader together with the cache directory built in the constructor. As a crawler
 * listener it receives paths with checksums, filters them and queues them as "path|checksum"
 * strings. A task started in the constructor drains that queue about once a second through
 * PreviewRenderer. Disposal cancels that task and sets a flag that stops the draining loop, then
 * waits briefly for it to report that it has stopped.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Common;
using Obroren.Library.Preview;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mime;
using System.Threading;
using System.Threading.Tasks;

namespace Obroren.Web.DAV.Server
{
    public class PreviewService : IDavHandler, ICrawlerListener, IDisposable
    {
        string IDavHandler.HttpMethod => "PREVIEW";

        private readonly IContentConversionService _contentConversionService;

        private readonly IDCServices _services;
        private readonly string _previewCacheRoot;

        public PreviewService(IContentConversionService contentConversionService, IDCServices service, ILogger logger,
            string cachePath)
        {
            _logger = logger;
            _previewCreateQue = new Queue<string>();
            _contentConversionService = contentConversionService;
            _services = service;

            // With a cachePath of /data this gives /data/previews/ on Unix. The trailing separator
            // is needed because cache file paths are formed by appending the checksum directly.
            _previewCacheRoot = $"{cachePath}{Path.DirectorySeparatorChar.ToString()}previews{Path.DirectorySeparatorChar.ToString()}";
            if (!Directory.Exists(_previewCacheRoot))
            {
                Directory.CreateDirectory(_previewCacheRoot);
            }

            _previewCreationCancelToken = new CancellationTokenSource();
            // The loop starts at once, so the logger and queue must already be assigned above this
            // line.
            Task.Run(() => { PreviewCreationProcess(_previewCreationCancelToken.Token); }, _previewCreationCancelToken.Token);
        }

        FuncResponse IDavHandler.Run(HttpContext context, UserInfo currentUser, Dictionary<string, IDCServices> serviceList, Func<ResourcePath, string> mimeLookup)
        {
            return PreviewDownloader.Download(context, currentUser, _contentConversionService, serviceList,
	            mimeLookup,  _previewCacheRoot);
       }

        #region dispose and finalize

		~PreviewService()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // ProcessPdfCreationQue checks this flag between steps, so a drain in progress stops
            // after the current render instead of at the next poll.
            _disposingCurrently = true;
            _previewCreationCancelToken.Cancel(false);

            if (disposing)
            {
                // Only an explicit Dispose waits; the finalizer path just cancels.
                WaitIndexQueThread();
            }
        }

        private void WaitIndexQueThread()
        {
            // Waits at most about 100 ms (10 × 10 ms) for the loop to set
            // _previewQueThreadStopped, then returns even if a render is still running.
            for (int k = 0; !_previewQueThreadStopped && k < 10; k++)
            {
                Thread.Sleep(10);
            }
        }

        #endregion

        #region index creation

        #region removal

        public void AddPathToRemovalQueue(string path)
        {
        }

        #endregion

        public void AddPathToQueue(string path, string eTag, string checkSum)
        {
            // Entries are dropped here for the same reasons RenderPdf would skip them: no path, a
            // blank checksum, a collection, or an extension not convertible to PDF.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(checkSum))
            {
                return;
            }

            if (ResourcePath.Create(path).IsCollectionPath())
            {
                return;
            }

            var fileExtension = new EntryPath(path).GetExtension();
            if (fileExtension.StartsWith("."))
            {
                fileExtension = fileExtension.Substring(1);
            }
            var possiblePreviewTypes = _contentConversionService.GetTypesByOutput("pdf");
            if (!possiblePreviewTypes.Contains(fileExtension))
            {
                return;
            }

            var que = path +"|" + (checkSum ?? string.Empty);
            lock (_previewCreateQue)
            {
                // Identical path and checksum pairs are queued once, while the same path with a
                // new checksum is queued again.
                if (!_previewCreateQue.Contains(que))
                {
                    _previewCreateQue.Enqueue(que);
                }
            }
        }

        private (string path,  string checkSum) DequeItemFromPreviewQue()
        {
            string item;
            lock (_previewCreateQue)
            {
                item = _previewCreateQue.Dequeue();
            }
            // Splits the entry back apart; for example "/docs/a.docx|ab12" gives path
            // "/docs/a.docx" and checksum "ab12".
            var parts = item.Split('|');
            return (path: parts[0], checkSum: parts[1]);
        }
        #endregion

        #region pdf creation in background

        private readonly ILogger _logger;

        private readonly Queue<string> _previewCreateQue;
        private CancellationTokenSource _previewCreationCancelToken;
        private bool _disposingCurrently;
        private bool _previewQueThreadStopped;

        /// <summary>
        /// All exceptions are caught, so any failure during a render ends this loop for good with
        /// _previewQueThreadStopped set. After that, paths queued later are no longer rendered in
        /// the background.
        /// </summary>
        private void PreviewCreationProcess(CancellationToken cancelToken)
        {
            try
            {
                _logger.LogInformation("Preview creation process has been successfully started..");

                while (true)
                {
                    if (cancelToken.IsCancellationRequested)
                    {
                        _logger.LogInformation("Indexer process has been successfully ended.");
                        // Lets WaitIndexQueThread return before its time limit.
                        _previewQueThreadStopped = true;
                        break;
                    }
                    else
                    {
                        ProcessPdfCreationQue();
                    }
                    Thread.Sleep(1000);
                }
            }
            catch (ThreadStateException threadException)
            {
                _logger.LogError(threadException, "Preview creation thread state exception.");
                _previewQueThreadStopped = true;
            }
            catch (Exception prcExecption)
            {
                _logger.LogError(prcExecption ,"Preview creation while processing index que.");
                _previewQueThreadStopped = true;
            }
        }

        private void ProcessPdfCreationQue()
        {
            // Drains everything queued before the next one-second poll. The flag is checked again
            // before dequeueing and before rendering, so disposal can cut in between those steps.
            while (_previewCreateQue.Count > 0 && !_disposingCurrently)
            {
                if (!_disposingCurrently)
                {
                    var el = DequeItemFromPreviewQue();
                    var path = el.path;
                    var checkSum = el.checkSum;
                    if (!_disposingCurrently)
                    {
                        PreviewRenderer.RenderPdf(_contentConversionService, _services.GetContentOperation, _previewCacheRoot, path, checkSum);

                        _logger.LogInformation("Preview created: " + path);
                    }
                }

                if (!_disposingCurrently)
                {
                    Thread.Sleep(100); // sleep after rendering next file
                }
            }
        }
		#endregion
	}
}
