/*
 * Decorates a set-creation-date operation. After the wrapped instance succeeds, the wrapper writes
 * an activity entry carrying the new date as JSON and enqueues a PropertyModified action for the
 * updated resource. It then returns the instance's result unchanged. If the inner call throws,
 * neither the activity nor the queue entry is produced.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Obroren.Library.DataLayer.Operations;

public sealed class SetCreationDateWrapper : OperationWrapper,
                                             ISetCreationDateOperation
{
   private readonly ISetCreationDateOperation _instance;

   public SetCreationDateWrapper(ILogger logger,
                                 IActivityListener activityListener,
                                 ISetCreationDateOperation instance,
                                 ActionQueue actionQue,
                                 IGetResourceOperation getResourceOperation)
      : base(logger,
             activityListener,
             actionQue,
             getResourceOperation)
   {
      _instance = instance;
   }

   async Task<IResourceInfo> ISetCreationDateOperation.RunAsync(IUserInfo currentUser,
                                                                ResourcePath resourcePath,
                                                                DateTime newCreationDate)
   {
      IResourceInfo resourceInfo = await _instance.RunAsync(currentUser,
                                                            resourcePath,
                                                            newCreationDate).NoContext();

      // The anonymous object takes its member name from the parameter, so the payload is a
      // one-member object keyed newCreationDate. Newtonsoft writes the date in its default ISO
      // 8601 form.
      string payload = JsonConvert.SerializeObject(new
                                                   {
                                                      newCreationDate
                                                   });

      // Id and path come from the returned resource info, not the input path, and the timestamp is
      // taken only after the inner call has finished.
      ActivityListener.WriteActivity(currentUser,
                                     resourceInfo.Id,
                                     resourceInfo.Path,
                                     UserAction.SetCreationDate,
                                     DateTime.UtcNow,
                                     payload);

      ActionQue.Enqueue(UserAction.PropertyModified,
                        resourceInfo);

      return resourceInfo;
   }
}
