/*
 * Decorates a set-read-only-attribute operation. After the wrapped instance succeeds, the wrapper
 * records the new flag in a JSON activity payload and enqueues a PropertyModified action for the
 * updated resource. It then returns the instance's result as is. If the inner call fails, nothing
 * is written or enqueued.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Obroren.Library.DataLayer.Operations;

public sealed class SetReadOnlyAttributeWrapper : OperationWrapper,
                                                  ISetReadOnlyAttributeOperation
{
   private readonly ISetReadOnlyAttributeOperation _instance;

   public SetReadOnlyAttributeWrapper(ILogger logger,
                                      IActivityListener activityListener,
                                      ISetReadOnlyAttributeOperation instance,
                                      ActionQueue actionQue,
                                      IGetResourceOperation getResourceOperation)
      : base(logger,
             activityListener,
             actionQue,
             getResourceOperation)
   {
      _instance = instance;
   }

   async Task<IResourceInfo> ISetReadOnlyAttributeOperation.RunAsync(IUserInfo currentUser,
                                                                     ResourcePath resourcePath,
                                                                     bool isReadOnly)
   {
      IResourceInfo r = await _instance.RunAsync(currentUser,
                                                 resourcePath,
                                                 isReadOnly).NoContext();

      // Marking a resource read-only gives {"isReadOnly":true}; clearing the flag gives
      // {"isReadOnly":false}.
      string payload = JsonConvert.SerializeObject(new
                                                   {
                                                      isReadOnly
                                                   });

      // Uses the returned resource's id and path rather than the input path, with a UTC timestamp
      // taken after the inner call.
      ActivityListener.WriteActivity(currentUser,
                                     r.Id,
                                     r.Path,
                                     UserAction.SetReadOnlyAttribute,
                                     DateTime.UtcNow,
                                     payload);

      // The queue gets the generic PropertyModified action, not SetReadOnlyAttribute; the specific
      // action is kept only in the activity entry.
      ActionQue.Enqueue(UserAction.PropertyModified,
                        r);

      return r;
   }
}
