/*
 * Decorates a set-description operation. The wrapped instance runs first; then an activity entry
 * records the new description as JSON and a PropertyModified action is enqueued for the returned
 * resource. The result is passed back unchanged, and an exception from the inner call skips both
 * recording steps.
 */
using Obroren.Base;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Obroren.Abstractions;

namespace Obroren.Library.DataLayer.Operations;

public sealed class SetDescriptionWrapper : OperationWrapper,
                                            ISetDescriptionOperation
{
   private readonly ISetDescriptionOperation _instance;

   public SetDescriptionWrapper(ILogger logger,
                                IActivityListener activityListener,
                                ISetDescriptionOperation instance,
                                ActionQueue actionQue,
                                IGetResourceOperation getResourceOperation)
      : base(logger,
             activityListener,
             actionQue,
             getResourceOperation)
   {
      _instance = instance;
   }

   async Task<IResourceInfo> ISetDescriptionOperation.RunAsync(IUserInfo currentUser,
                                                               ResourcePath resourcePath,
                                                               string newDescription)
   {
      IResourceInfo r = await _instance.RunAsync(currentUser,
                                                 resourcePath,
                                                 newDescription).NoContext();

      // For example, a description of "Quarterly notes" serializes as {"newDescription":"Quarterly
      // notes"}. A null description is written as a null value.
      string payload = JsonConvert.SerializeObject(new
                                                   {
                                                      newDescription
                                                   });

      // The activity is written before the action is enqueued. An exception here would leave the
      // queue untouched even though the change has already been applied.
      ActivityListener.WriteActivity(currentUser,
                                     r.Id,
                                     r.Path,
                                     UserAction.SetDescription,
                                     DateTime.UtcNow,
                                     payload);

      ActionQue.Enqueue(UserAction.PropertyModified,
                        r);

      return r;
   }
}
