/*
 * Keeps a resource's lock as a JSON string in its Lock property. Writing stores the serialized
 * lock info. Reading parses that string and sets the lock root to the queried path, then decides
 * by kind and expiry. A check-out lock is returned with its expiry moved forward. An unexpired
 * lock is returned as is. An expired lock is cleaned up and reported as no lock.
 */
using Obroren.Abstractions;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Newtonsoft.Json;
using System.Net;

namespace Obroren.Library.DataLayer.Functions;

internal static class LockFunctions
{
   /// <summary>
   /// The user and the trailing flag are discarded, so only the path and the lock info decide what
   /// is stored.
   /// </summary>
   internal static async Task SetLockAsync(IUserInfo _,
                                           IStorageService storage,
                                           ResourcePath resourcePath,
                                           ILockInfo lockInfo,
                                           bool _1)
   {
      string obrorenProperty = JsonConvert.SerializeObject(lockInfo,
                                                               new JsonSerializerSettings
                                                               {
                                                                  ObjectCreationHandling = ObjectCreationHandling.Replace
                                                               });

      await storage.SetPropertyValueAsync(resourcePath,
                                          PropertyNames.Lock,
                                          obrorenProperty).NoContext();
   }

   internal static async Task<ILockInfo?> ReadLockInfoAsync(IStorageService storage,
                                                            ResourcePath resourcePath)
   {
      string? val = await storage.GetPropertyValueAsync(resourcePath,
                                                        PropertyNames.Lock).NoContext();

      // A missing or blank property value means the resource holds no lock.
      if (string.IsNullOrWhiteSpace(val))
         return null;

      LockInfo? lockInfo = JsonConvert.DeserializeObject<LockInfo>(val);
      if (lockInfo == null)
      {
         throw new ObrorenException(HttpStatusCode.ExpectationFailed, 
                                        "Lock info cannot be parsed.");
      }

      // The root always comes from the path being read, not from the stored JSON.
      lockInfo.Lockroot = resourcePath;

      // Check-out locks skip the expiry test entirely. Each read sets the expiry to 30 days after
      // the current time on the returned object only, and the stored JSON is not rewritten.
      if (lockInfo.ForCheckOut)
      {
         // unlocking should not be allowed!
         lockInfo.LockeduntilUTC = DateTime.Now.AddDays(30).ToUniversalTime(); // almost forever!
         return lockInfo;
      }

      // The comparison is strict, so an expiry exactly equal to the current UTC time counts as
      // expired and falls through to cleanup.
      if (lockInfo.LockeduntilUTC > DateTime.UtcNow)
         return lockInfo;

      // The workspace copy is deleted before the property is removed. If that deletion throws, the
      // expired lock stays stored and the next read tries the cleanup again.
      if (!resourcePath.IsCollectionPath)
      {
         await storage.DeleteWorkspaceCopyAsync(new EntryPath(resourcePath.Value)).NoContext();
      }

      await storage.RemovePropertyAsync(resourcePath,
                                        PropertyNames.Lock).NoContext();

      return null;
   }
}
