/*
 * Decorates an IEnableVersionControlOperation by handing each call straight to the wrapped
 * instance. Unlike the property-setter wrappers, it writes no activity and enqueues nothing after
 * the call.
 */
using Obroren.Base;
using Obroren.Types;
using Microsoft.Extensions.Logging;
using Obroren.Abstractions;

namespace Obroren.Library.DataLayer.Operations;

public sealed class EnableVersionControlWrapper : OperationWrapper,
                                                  IEnableVersionControlOperation
{
   /// <summary>
   /// The real operation that every call on this wrapper is delegated to.
   /// </summary>
   private readonly IEnableVersionControlOperation _instance;

   public EnableVersionControlWrapper(ILogger logger,
                                      IActivityListener activityListener,
                                      IEnableVersionControlOperation instance,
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
   /// Explicit interface implementation, so this method is reachable only through an
   /// IEnableVersionControlOperation reference, not on the class itself.
   /// </summary>
   async Task IEnableVersionControlOperation.RunAsync(IUserInfo currentUser,
                                                      EntryPath entryPath)
   {
      await _instance.RunAsync(currentUser,
                               entryPath).NoContext();
   }
}
