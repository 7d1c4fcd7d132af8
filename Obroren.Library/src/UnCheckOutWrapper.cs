/*
 * Decorates an un-check-out operation. It runs the wrapped instance and then records an UnCheckOut
 * activity against the resource that instance returns. The activity carries an empty payload, and
 * unlike the property setters nothing is enqueued.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Types;
using Microsoft.Extensions.Logging;

namespace Obroren.Library.DataLayer.Operations;

public sealed class UnCheckOutWrapper : OperationWrapper,
                                        IUnCheckOutOperation
{
   private readonly IUnCheckOutOperation _instance;

   public UnCheckOutWrapper(ILogger logger,
                            IActivityListener activityListener,
                            IUnCheckOutOperation instance,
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
   /// Explicit interface implementation, callable only through an IUnCheckOutOperation reference.
   /// </summary>
   async Task<IResourceInfo> IUnCheckOutOperation.RunAsync(IUserInfo currentUser,
                                                           EntryPath entryPath)
   {
      IResourceInfo r = await _instance.RunAsync(currentUser,
                                                 entryPath).NoContext();

      // Id and path come from the returned resource. Nothing is recorded if the inner call throws,
      // because this line is never reached.
      ActivityListener.WriteActivity(currentUser,
                                     r.Id,
                                     r.Path,
                                     UserAction.UnCheckOut,
                                     DateTime.UtcNow,
                                     string.Empty);
      return r;
   }
}
