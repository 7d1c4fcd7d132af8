/*
 * Decorates the operations that write access control information. Replacing a whole list and
 * swapping one principal for another each run on the wrapped instance first. Each then writes a
 * ReplaceAccessControlInformation activity whose JSON payload describes the change, and returns
 * the instance's result. Neither method enqueues an action, and an exception from the inner call
 * skips the activity entry. Because both methods use the same action, readers of the activity log
 * tell them apart by the shape of the payload.
 */
using Obroren.Base;
using Obroren.Common;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Obroren.Abstractions;

namespace Obroren.Library.DataLayer.Operations;

public sealed class WriteAccessControlListWrapper : OperationWrapper,
                                                    IWriteAccessControlList
{
   /// <summary>
   /// The real access control writer that both methods delegate to.
   /// </summary>
   private readonly IWriteAccessControlList _instance;

   public WriteAccessControlListWrapper(ILogger logger,
                                        IActivityListener activityListener,
                                        IWriteAccessControlList instance,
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
   /// RunAsync is implemented publicly, unlike ReplacePrincipalAsync. It can therefore be called on
   /// the class directly as well as through the interface.
   /// </summary>
   public async Task<IResourceInfo> RunAsync(IUserInfo currentUser,
                                             ResourcePath resourcePath,
                                             IEnumerable<IAccessControlElement> acl)
   {
      // The sequence is materialized once, so the inner call and the payload see the same elements
      // and a lazy or single-pass sequence is not enumerated twice.
      var acList = acl.ToList();

      IResourceInfo resourceInfo = await _instance.RunAsync(currentUser,
                                                            resourcePath,
                                                            acList).NoContext();

      // This projection is lazy and runs when SerializeObject walks it. Each entry's privileges
      // are reduced to their Value members.
      var record = acList.Select(ace => new
                                        {
                                           ace.PrincipalName,
                                           ace.Granted,
                                           Privileges = ace.Privileges.Select(p => p.Value),
                                           ace.ExpirationDate,
                                           ace.InvitationList
                                        });

      // The payload is a JSON array with one object per entry, holding PrincipalName, Granted,
      // Privileges, ExpirationDate and InvitationList. An empty list serializes as [].
      string payload = JsonConvert.SerializeObject(record);

      ActivityListener.WriteActivity(currentUser,
                                     resourceInfo.Id,
                                     resourceInfo.Path,
                                     UserAction.ReplaceAccessControlInformation,
                                     DateTime.UtcNow,
                                     payload);
      return resourceInfo;
   }

   async Task<IResourceInfo> IWriteAccessControlList.ReplacePrincipalAsync(IUserInfo currentUser,
                                                                           ResourcePath resourcePath,
                                                                           PrincipalName oldPrincipal,
                                                                           PrincipalName newPrincipal,
                                                                           CancellationToken cancellationToken)
   {
      IResourceInfo resourceInfo = await _instance.ReplacePrincipalAsync(currentUser,
                                                                         resourcePath,
                                                                         oldPrincipal,
                                                                         newPrincipal,
                                                                         cancellationToken).NoContext();

      // The payload has two members, oldPrincipal and newPrincipal; how each PrincipalName is
      // written depends on how Newtonsoft serializes that type.
      string payload = JsonConvert.SerializeObject(new
                                                   {
                                                      oldPrincipal,
                                                      newPrincipal
                                                   });

      // Recorded under the same action as a full list replacement, using the returned resource's
      // id and path.
      ActivityListener.WriteActivity(currentUser,
                                     resourceInfo.Id,
                                     resourceInfo.Path,
                                     UserAction.ReplaceAccessControlInformation,
                                     DateTime.UtcNow,
                                     payload);
      return resourceInfo;
   }
}
