/*
 * Decorates a set-owner operation. The wrapped instance changes the owner first. The wrapper then
 * writes an activity whose JSON payload holds the new owner, enqueues PropertyModified for the
 * returned resource and hands that resource back. An exception from the inner call stops both
 * follow-up steps.
 */
using Obroren.Base;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Obroren.Abstractions;

namespace Obroren.Library.DataLayer.Operations;

public sealed class SetOwnerWrapper : OperationWrapper,
                                      ISetOwnerOperation
{
   private readonly ISetOwnerOperation _instance;

   public SetOwnerWrapper(ILogger logger,
                          IActivityListener activityListener,
                          ISetOwnerOperation instance,
                          ActionQueue actionQue,
                          IGetResourceOperation getResourceOperation)
      : base(logger,
             activityListener,
             actionQue,
             getResourceOperation)
   {
      _instance = instance;
   }

   async Task<IResourceInfo> ISetOwnerOperation.RunAsync(IUserInfo currentUser,
                                                         ResourcePath resourcePath,
                                                         string newOwner)
   {
      IResourceInfo r = await _instance.RunAsync(currentUser,
                                                 resourcePath,
                                                 newOwner).NoContext();

      // The owner string appears verbatim under the key newOwner, for example
      // {"newOwner":"user42"}.
      string payload = JsonConvert.SerializeObject(new
                                                   {
                                                      newOwner
                                                   });

      // Recorded against the id and path of the returned resource, timestamped in UTC after the
      // change completed.
      ActivityListener.WriteActivity(currentUser,
                                     r.Id,
                                     r.Path,
                                     UserAction.SetOwner,
                                     DateTime.UtcNow,
                                     payload);

      ActionQue.Enqueue(UserAction.PropertyModified,
                        r);

      return r;
   }
}
