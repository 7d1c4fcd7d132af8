/*
 * Holds the index, temp and cache directory helpers and the logger used by Indexer and Searcher;
 * it owns nothing to release, so Dispose and the finalizer do no work.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Obroren.Library.Indexing
{
	public class IndexerConfiguration : IDisposable
	{
		~IndexerConfiguration()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// Arguments are stored as given; none is checked for null.
		/// </summary>
		public IndexerConfiguration(DcDirectoryHelper indexDir, DcDirectoryHelper tempDir,  DcDirectoryHelper cacheDir, ILogger logger)
		{
			_indexDir = indexDir;
			_tempDir = tempDir;
			_cacheDir = cacheDir;
			this.logger = logger;
		}

		private readonly DcDirectoryHelper _indexDir;
		private readonly DcDirectoryHelper _tempDir;
		private readonly DcDirectoryHelper _cacheDir;
		private readonly ILogger logger;

		public DcDirectoryHelper IndexDir => _indexDir;

		public DcDirectoryHelper TempDir => _tempDir;

		public DcDirectoryHelper CacheDir => _cacheDir;

		public ILogger Logger => logger;
	}
}
