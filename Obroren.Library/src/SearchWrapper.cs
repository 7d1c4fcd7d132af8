/*
 * Decorates a search operation by streaming the wrapped instance's results back one at a time, in
 * the order it yields them. No activity is written and nothing is enqueued, so searching leaves no
 * record through this wrapper.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.SearchService.Abstractions;
using SearchParameters = Obroren.SearchService.Abstractions.SearchParameters;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using System.Runtime.CompilerServices;

namespace Obroren.Library.DataLayer.Operations;

public sealed class SearchWrapper : OperationWrapper,
                                   ISearchOperation
{
   /// <summary>
   /// The real search that produces every result this wrapper yields.
   /// </summary>
   private readonly ISearchOperation _instance;

   public SearchWrapper(ILogger logger,
                        IActivityListener activityListener,
                        ISearchOperation instance,
                        ActionQueue actionQue,
                        IGetResourceOperation getResourceOperation)
      : base(logger,
             activityListener,
             actionQue,
             getResourceOperation)
   {
      _instance = instance;
   }

   /// <summary>
   /// EnumeratorCancellation lets a token supplied through WithCancellation on the returned stream
   /// reach this parameter and flow on to the inner search.
   /// </summary>
   async IAsyncEnumerable<IResourceInfo> ISearchOperation.RunAsync(IUserInfo currentUser,
                                                                   SearchParameters searchParameters,
                                                                   [EnumeratorCancellation] CancellationToken cancellationToken)
   {
      // Results are passed on as they arrive rather than collected first. A caller that stops
      // enumerating early therefore also ends the inner enumeration.
      await foreach (IResourceInfo resourceInfo in _instance.RunAsync(currentUser,
                                                                      searchParameters,
                                                                      cancellationToken))
      {
         yield return resourceInfo;
      }
   }
}
