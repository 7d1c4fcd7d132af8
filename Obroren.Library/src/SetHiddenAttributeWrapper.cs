/*
 * Decorates a set-hidden-attribute operation. Once the wrapped instance returns, the wrapper
 * records the new flag as a JSON activity payload, enqueues a PropertyModified action for the
 * updated resource and returns the instance's result. Nothing is recorded or enqueued when the
 * inner call throws.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Obroren.Library.DataLayer.Operations;

public sealed class SetHiddenAttributeWrapper : OperationWrapper,
                                                ISetHiddenAttributeOperation
{
   private readonly ISetHiddenAttributeOperation _instance;

   public SetHiddenAttributeWrapper(ILogger logger,
                                    IActivityListener activityListener,
                                    ISetHiddenAttributeOperation instance,
                                    ActionQueue actionQue,
                                    IGetResourceOperation getResourceOperation)
      : base(logger,
             activityListener,
             actionQue,
             getResourceOperation)
   {
      _instance = instance;
   }

   async Task<IResourceInfo> ISetHiddenAttributeOperation.RunAsync(IUserInfo currentUser,
                                                                   ResourcePath resourcePath,
                                                                   bool isHidden)
   {
      IResourceInfo r = await _instance.RunAsync(currentUser,
                                                 resourcePath,
                                                 isHidden).NoContext();

      // Hiding a resource gives {"isHidden":true}; unhiding it gives {"isHidden":false}.
      string payload = JsonConvert.SerializeObject(new
                                                   {
                                                      isHidden
                                                   });

      // Id and path are read from the resource the inner operation returned, with the time taken
      // in UTC after that call.
      ActivityListener.WriteActivity(currentUser,
                                     r.Id,
                                     r.Path,
                                     UserAction.SetHiddenAttribute,
                                     DateTime.UtcNow,
                                     payload);

      // The change is queued as the general PropertyModified action, the same action the
      // description, owner, date and read-only wrappers enqueue.
      ActionQue.Enqueue(UserAction.PropertyModified,
                        r);

      return r;
   }
}
