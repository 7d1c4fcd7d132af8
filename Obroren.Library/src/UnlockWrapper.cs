/*
 * Decorates an unlock operation. The wrapped instance performs the unlock, and the wrapper then
 * writes an Unlock activity with an empty payload for the returned resource. No action is
 * enqueued, and a failed unlock leaves no activity entry.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations;

public sealed class UnlockWrapper : OperationWrapper,
                                    IUnlockOperation
{
   private readonly IUnlockOperation _instance;

   public UnlockWrapper(ILogger logger,
                        IActivityListener activityListener,
                        IUnlockOperation instance,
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
   /// The lock token and the cancellation token are passed through unchanged. The lock token is not
   /// copied into the activity payload.
   /// </summary>
   async Task<IResourceInfo> IUnlockOperation.RunAsync(IUserInfo currentUser,
                                                       ResourcePath resourcePath,
                                                       string lockToken,
                                                       CancellationToken cancellationToken)
   {
      IResourceInfo r = await _instance.RunAsync(currentUser,
                                                 resourcePath,
                                                 lockToken,
                                                 cancellationToken).NoContext();

      // Written only after the inner unlock completed, using the returned resource's id and path
      // and the current UTC time.
      ActivityListener.WriteActivity(currentUser,
                                     r.Id,
                                     r.Path,
                                     UserAction.Unlock,
                                     DateTime.UtcNow,
                                     string.Empty);
      return r;
   }
}
