using System.Net;
using System.Runtime.CompilerServices;

using Microsoft.Extensions.Logging;

using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Functional;
using Obroren.SearchService.Abstractions;
using SearchParameters = Obroren.SearchService.Abstractions.SearchParameters;
using Obroren.Storage.Abstractions;
using Obroren.Types;

namespace Obroren.Library.DataLayer.Operations
{
    public sealed class SearchOperation : ResourceOperation, ISearchOperation
    {
        private readonly ISearchService _searcher;
        private readonly IGetResourceOperation _getResourceOperation;
        private readonly ActionQueue _actionQue;

        public SearchOperation(
            ILogger logger,
            IStorageService storage,
            ISearchService searcher,
            IGetResourceOperation getResourceOperation,
            ActionQueue actionQue
        ) : 
            base(logger, storage)
        {
            _searcher = searcher;
            _getResourceOperation = getResourceOperation;
            _actionQue = actionQue;
        }

        /// <summary>
        /// Runs a search and streams the hits as resource info, checking each hit against storage
        /// as it goes. Each result is resolved for the current user through the get-resource
        /// operation. A hit whose ETag no longer matches is queued for reindexing and skipped, and
        /// a hit that is no longer found is queued for removal from the index. Only hits that
        /// resolve and still match are yielded, so the caller can receive fewer items than the
        /// search returned.
        /// </summary>
        async IAsyncEnumerable<IResourceInfo> ISearchOperation.RunAsync(IUserInfo currentUser, SearchParameters searchParameters, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // The search call is awaited once for the whole result set, which is then walked as an
            // async sequence bound to the token.
            await foreach (var searchResult in (await _searcher.SearchAsync(searchParameters, cancellationToken))
                .ToAsyncEnumerable().WithCancellation(cancellationToken))
            {
                // The token is also checked for each hit, so cancellation stops the loop before
                // the next storage lookup even if the source sequence does not observe the token.
                cancellationToken.ThrowIfCancellationRequested();
                var response = await _getResourceOperation.RunAsync(currentUser, ResourcePath.Create(searchResult.Path));
                var result = response.Match(
                        //This block will handle success case return
                        resourceInfo =>
                        {
                            // A differing ETag means the indexed entry is out of date. The current
                            // info is queued to the indexing service, and the hit is left out of
                            // this enumeration.
                            if (searchResult.ETag != resourceInfo.ETag)
                            {
                                _actionQue.EnqueueToService("indexing", resourceInfo);
                                return null;
                            }
                            return resourceInfo;
                        },
                        //This block should enque resource to be delete from search index
                        ex =>
                        {
                            if (ex is ObrorenException obrorenException)
                            {
                                switch (obrorenException.HttpStatusCode)
                                {
                                    case HttpStatusCode.NotFound:
                                        // Only the path is known when the lookup fails, so a
                                        // ResourceInfo built from the path alone is queued for
                                        // removal.
                                        var path = ResourcePath.Create(searchResult.Path);
                                        if (path.IsCollectionPath)
                                        {
                                            _actionQue.EnqueueToService("indexing-removal", new ResourceInfo(path));
                                        }
                                        else
                                        {
                                            _actionQue.EnqueueToService("indexing-removal", new ResourceInfo(path));
                                        }

                                        break;
                                    // Only InternalServerError ends the enumeration. Other
                                    // Obroren errors, such as Forbidden, just drop the hit.
                                    case HttpStatusCode.InternalServerError:
                                        throw obrorenException;
                                }
                                // This is reached for NotFound and for every Obroren status other
                                // than InternalServerError; in each of these cases the hit is
                                // dropped.
                                return null;
                            }
                            // Exceptions that are not ObrorenException propagate unchanged and
                            // end the enumeration.
                            throw ex;
                        }
                    );

                // Null marks a dropped hit, from either the stale-ETag branch or the error branch.
                if (result != null)
                {
                    yield return result;
                }
            }
        }
    }
}
