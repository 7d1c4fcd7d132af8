/*
 * Applies WebDAV PROPPATCH requests to one resource and reports each property outcome as a
 * propstat entry in a multistatus document. PropPatchHandler checks that the resource exists,
 * corrects a collection path, builds a PropPatchRequest from the body and opens the writer's outer
 * elements. ProcessPropPatch then walks the request's patch sections and sends each parameter to a
 * setter. Each setter calls IDAVImplementor and writes propstats through the shared IWebWriter,
 * turning a DAVException into a propstat with that exception's status and message so other
 * properties still run. The propstat array must be open before ProcessPropPatch runs and closed
 * after it.
 */
using Obroren.HelperLibrary;
using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.Base;
using Obroren.WebDAV.ResponseWriters;
using Obroren.WebDAV.Serilizaition;
using Microsoft.AspNetCore.Http;
using System.Net;
using System.Security.Claims;
using System.Text.Json;
using Properties = Obroren.WebDAV.Base.Properties;

namespace Obroren.HttpHandlers
{
   /// <summary>
   /// Holds one set or remove block of a PROPPATCH request: the operation in MethodType and the
   /// property values keyed by name. Values are objects because cutoff and meta.* entries are
   /// nested dictionaries rather than strings.
   /// </summary>
   public class PatchSection
   {
      /// <summary>
      /// Compared case-insensitively against "set" and "remove" by ProcessPropPatch; any other
      /// value leaves most properties untouched.
      /// </summary>
      private readonly string _methodType;
      /// <summary>
      /// Starts empty and is filled by callers through Parameters. Keys use the default
      /// case-sensitive comparer, so lookups must use the key's original casing, as
      /// SetResourcePropertiesAsync does.
      /// </summary>
      private readonly Dictionary<string, object> _parameters;

      public PatchSection (string methodType)
      {
         _methodType = methodType;
         _parameters = new Dictionary<string, object>();
      }

      public Dictionary<string, object> Parameters => _parameters;
      public string MethodType => _methodType;

      /// <summary>
      /// Returns an empty string when the key is absent or its value converts to null, so callers
      /// never receive null. A nested dictionary value is not expanded here; Convert.ToString gives
      /// its type name, not its contents.
      /// </summary>
      public string GetStringParameter(string paramName)
      {
         if (_parameters.ContainsKey(paramName))
            return Convert.ToString(_parameters[paramName]) ?? string.Empty;

         return string.Empty;
      }
   }

   /// <summary>
   /// Translates patch sections into IDAVImplementor calls and writes a propstat for each property
   /// it acts on. Unrecognised keys are skipped without output, and so is win32fileattributes on a
   /// collection.
   /// </summary>
   public static class ProcessPropPatch
   {
      /// <summary>
      /// Sections are awaited one after another, so properties are applied and their propstats
      /// written in section order. A later section can overwrite a value set by an earlier one.
      /// </summary>
      public static async Task ResponseAsync(IDAVImplementor implementor, ClaimsPrincipal currentUser, PropPatchRequest ppRequest, IWebWriter ww)
      {
         foreach (var patchSection in ppRequest.PatchSections)
            await SetResourcePropertiesAsync(implementor, currentUser, ppRequest.ResourcePath, patchSection, ww);
      }

      private static async Task SetResourcePropertiesAsync(IDAVImplementor implementor, ClaimsPrincipal currentUser,
         IDavResourcePath resourcePath, PatchSection patchSection, IWebWriter ww)
      {
         // What elements that are allowed to set is pr. RFC4918 or maybe 4331, but we only allow to set Resource's properties.
         foreach (var paramName in patchSection.Parameters.Keys)
         {
            // The key is lowercased only for matching, so "Owner" and "owner" both hit the same
            // case, while the original key is kept for dictionary lookups. Keys starting with
            // "meta." match no case and are handled by the check after the switch.
            switch (paramName.ToLowerInvariant())
            {
               case "owner":
                  if (patchSection.MethodType.Equals("set", StringComparison.OrdinalIgnoreCase))
                  {
                     var newOwner = patchSection.GetStringParameter(paramName);
                     await SetOwnerAsync(currentUser, resourcePath, implementor, ww, newOwner);
                  }

                  break;

               // Unlike the other cases, description is always written. For any method type other
               // than set, including remove, the description is set to an empty string.
               case "description":
                  var newDescription = string.Empty;

                  if (patchSection.MethodType.Equals("set", StringComparison.OrdinalIgnoreCase))
                     newDescription = patchSection.GetStringParameter(paramName);

                  await SetDescriptionAsync(currentUser, resourcePath, implementor, ww, newDescription);
                  break;

               case "creationdate":
                  if (patchSection.MethodType.Equals("set", StringComparison.OrdinalIgnoreCase))
                  {
                     var newCreationDate = patchSection.GetStringParameter(paramName);
                     await SetCreationDateAsync(currentUser, resourcePath, implementor, ww, newCreationDate);
                  }

                  break;

               case "ishidden":
                  if (patchSection.MethodType.Equals("set", StringComparison.OrdinalIgnoreCase))
                  {
                     var attributeValue = patchSection.GetStringParameter(paramName);
                     await SetHiddenAttributeAsync(currentUser, resourcePath, implementor, ww, attributeValue);
                  }

                  break;

               case "isreadonly":
                  if (patchSection.MethodType.Equals("set", StringComparison.OrdinalIgnoreCase))
                  {
                     var attributeValue = patchSection.GetStringParameter(paramName);
                     await SetReadOnlyAttributeAsync(currentUser, resourcePath, implementor, ww, attributeValue);
                  }

                  break;

               case "cutoff":
                  if (patchSection.MethodType.Equals("set", StringComparison.OrdinalIgnoreCase))
                  {
                     // The cutoff value must itself be a Dictionary<string, object> for this cast
                     // to succeed; SetCutOffAsync then reads its "CutoffDate" entry.
                     var cutOffInfo = (Dictionary<string, object>)patchSection.Parameters[paramName];
                     await SetCutOffAsync(currentUser, resourcePath, implementor, ww, cutOffInfo);
                  }

                  if (patchSection.MethodType.Equals("remove", StringComparison.OrdinalIgnoreCase))
                     await RemoveCutOffAsync(currentUser, resourcePath, implementor, ww);

                  break;

               // Applied whatever the section's method type is, so a remove section carrying this
               // key still sets the attributes.
               case "win32fileattributes":
                  var fileAttributesValue = patchSection.GetStringParameter(paramName);
                  await SetWin32fileAttributesAsync(currentUser, resourcePath, implementor, ww, fileAttributesValue);
                  break;
            }

            // The full key, prefix included, is passed to the implementor and used as the property
            // name in the propstat.
            if (paramName.StartsWith("meta.", StringComparison.OrdinalIgnoreCase))
            {
               if (patchSection.MethodType.Equals("set", StringComparison.OrdinalIgnoreCase))
               {
                  var metaValues = (Dictionary<string, object>)patchSection.Parameters[paramName];
                 await SetMetaAsync(currentUser, resourcePath, implementor, ww, paramName, metaValues);
               }

               if (patchSection.MethodType.Equals("remove", StringComparison.OrdinalIgnoreCase))
                  await RemoveMetaAsync(currentUser, resourcePath, implementor, ww, paramName);
            }
         }
      }

      /// <summary>
      /// Stores the nested dictionary of values under the meta name and reports OK under that same
      /// name.
      /// </summary>
      private static async Task SetMetaAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath,
         IDAVImplementor implementor, IWebWriter ww, string metaName, Dictionary<string, object> metaValues)
      {
         try
         {
            await implementor.SetMetaAsync(currentUser, resourcePath, metaName, metaValues);
            await PropStatSerilization.SerializeAsync(ww, HttpStatusCode.OK, Properties.Resources.MetaDataSetSuccess,metaName);
         }
         catch (DAVException ex)
         {
            await PropStatSerilization.SerializeAsync(ww, ex.HttpStatusCode, ex.Message, metaName);
         }
      }

      /// <summary>
      /// Any value given with the key in a remove section is ignored; only the meta name is passed
      /// on.
      /// </summary>
      private static async Task RemoveMetaAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath,
         IDAVImplementor implementor, IWebWriter ww, string metaName)
      {
         try
         {
            await implementor.RemoveMetaAsync(currentUser, resourcePath, metaName);
            await PropStatSerilization.SerializeAsync(ww, HttpStatusCode.OK, Properties.Resources.MetaDataSetSuccess, metaName);
         }
         catch (DAVException ex)
         {
            await PropStatSerilization.SerializeAsync(ww, ex.HttpStatusCode, ex.Message, metaName);
         }
      }

      /// <summary>
      /// No validation happens here. A missing owner parameter arrives as an empty string and is
      /// passed to the implementor as is.
      /// </summary>
      private static async Task SetOwnerAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath,
         IDAVImplementor implementor, IWebWriter ww, string newOwner)
      {
         try
         {
            await implementor.SetOwnerAsync(currentUser, resourcePath, newOwner);
            await PropStatSerilization.SerializeAsync(ww, HttpStatusCode.OK,Properties.Resources.OwnerSetSuccess, "owner");
         }
         catch (DAVException ex)
         {
            await PropStatSerilization.SerializeAsync(ww, ex.HttpStatusCode, ex.Message, "owner");
         }
      }

      private static async Task SetDescriptionAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath,
         IDAVImplementor implementor, IWebWriter ww, string newDescription)
      {
         try
         {
            await implementor.SetDescriptionAsync(currentUser, resourcePath, newDescription);
            await PropStatSerilization.SerializeAsync(ww, HttpStatusCode.OK, Properties.Resources.DescriptionSetSuccess, "description");
         }
         catch (DAVException ex)
         {
            await PropStatSerilization.SerializeAsync(ww, ex.HttpStatusCode, ex.Message, "description");
         }
      }

      private static async Task SetCutOffAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath,
         IDAVImplementor implementor, IWebWriter ww, Dictionary<string, object> cutOffInfo)
      {
         // A missing key or a null value yields an empty string, which the next check rejects. The
         // lookup is case-sensitive, so an entry named "cutoffdate" would not be found.
         var strCutOffDate = cutOffInfo.ContainsKey("CutoffDate") ? cutOffInfo["CutoffDate"].ToString() ?? string.Empty : string.Empty;

         // DateTime.TryParse uses the current culture, so a day/month string can be read
         // differently on servers with different cultures. A failed parse reports 412 Precondition
         // Failed and never calls the implementor.
         if (string.IsNullOrEmpty(strCutOffDate) || !DateTime.TryParse(strCutOffDate, out var dtCutOffDate))
         {
            await PropStatSerilization.SerializeAsync(ww, HttpStatusCode.PreconditionFailed, Properties.Resources.InvalidDate,"cutoff");
            return;
         }

         try
         {
            await implementor.SetCutOffAsync(currentUser, resourcePath, dtCutOffDate);
            await PropStatSerilization.SerializeAsync(ww, HttpStatusCode.OK, Properties.Resources.CutoffSetSuccees, "cutoff");
         }
         catch (DAVException ex)
         {
            await PropStatSerilization.SerializeAsync(ww, ex.HttpStatusCode, ex.Message, "cutoff");
         }
      }

      private static async Task RemoveCutOffAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath,
         IDAVImplementor implementor, IWebWriter ww)
      {
         try
         {
            await implementor.RemoveCutOffAsync(currentUser, resourcePath);
            await PropStatSerilization.SerializeAsync(ww, HttpStatusCode.OK, Properties.Resources.CuttoffStatusRemoved,"cutoff");
         }
         catch (DAVException ex)
         {
            await PropStatSerilization.SerializeAsync(ww, ex.HttpStatusCode, ex.Message, "cutoff");
         }
      }

      private static async Task SetCreationDateAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath,
         IDAVImplementor implementor, IWebWriter ww, string newCreationdateText)
      {
         // An empty string, as returned for a missing parameter, fails the parse as well and gets
         // the same 412 propstat.
         if (!DateTime.TryParse(newCreationdateText, out var newCreationDate))
         {
            await PropStatSerilization.SerializeAsync(ww, HttpStatusCode.PreconditionFailed, Properties.Resources.InvalidDate, "creationdate");
            return;
         }

         try
         {
            await implementor.SetCreationDateAsync(currentUser, resourcePath, newCreationDate);
            await PropStatSerilization.SerializeAsync(ww, HttpStatusCode.OK, Properties.Resources.CreationDateSetSuccess,"creationdate");
         }
         catch (DAVException ex)
         {
            await PropStatSerilization.SerializeAsync(ww, ex.HttpStatusCode, ex.Message, "creationdate");
         }
      }

      private static async Task SetHiddenAttributeAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath,
         IDAVImplementor implementor, IWebWriter ww, string attributeValue)
      {
         // If the text is not accepted as a boolean, a 412 propstat is written and the implementor
         // is not called.
         if (!attributeValue.ParseBool(out var bolIsHidden))
         {
            await PropStatSerilization.SerializeAsync(ww, HttpStatusCode.PreconditionFailed, Properties.Resources.InvalidBoolValue, "ishidden");
            return;
         }

         try
         {
            await implementor.SetHiddenAttributeAsync(currentUser, resourcePath, bolIsHidden);
            await PropStatSerilization.SerializeAsync(ww, HttpStatusCode.OK, Properties.Resources.ResourceAttributeSetSuccess, "ishidden");
         }
         catch (DAVException ex)
         {
            await PropStatSerilization.SerializeAsync(ww, ex.HttpStatusCode, ex.Message, "ishidden");
         }
      }

      private static async Task SetReadOnlyAttributeAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath,
         IDAVImplementor implementor, IWebWriter ww, string attributeValue)
      {
         if (!attributeValue.ParseBool(out var bolIsReadOnly))
         {
            await PropStatSerilization.SerializeAsync(ww, HttpStatusCode.PreconditionFailed, Properties.Resources.InvalidBoolValue,"isreadonly");
            return;
         }

         try
         {
            await implementor.SetReadOnlyAttributeAsync(currentUser, resourcePath, bolIsReadOnly);
            await PropStatSerilization.SerializeAsync(ww, HttpStatusCode.OK, Properties.Resources.ResourceAttributeSetSuccess, "isreadonly");
         }
         catch (DAVException ex)
         {
            await PropStatSerilization.SerializeAsync(ww, ex.HttpStatusCode, ex.Message, "isreadonly");
         }
      }

      /// <summary>
      /// Maps a Win32 attribute bitmask onto the hidden and read-only settings; every other bit in
      /// the mask is ignored.
      /// </summary>
      private static async Task SetWin32fileAttributesAsync(ClaimsPrincipal currentUser, IDavResourcePath resourcePath,
         IDAVImplementor implementor, IWebWriter ww, string fileAttributesValue)
      {
         // Collections get no propstat at all for this property, so the response has no entry for
         // it.
         if (resourcePath.IsCollectionPath)
            return;

         // Only a plain decimal integer parses here; for example "0x22" fails and yields a 412
         // propstat.
         if (!int.TryParse(fileAttributesValue, out var intFileAttributes))
         {
            await PropStatSerilization.SerializeAsync(ww, HttpStatusCode.PreconditionFailed, Properties.Resources.InvalidBoolValue, "win32fileattributes");
            return;
         }

         var fileAttributes = (FileAttributes)intFileAttributes;
         try
         {
            // Both flags are set explicitly from the mask. For example, 3 (ReadOnly 1 | Hidden 2)
            // makes the resource hidden and read-only, while 32 (Archive alone) clears both.
            var bolIsHidden = (fileAttributes & FileAttributes.Hidden) == FileAttributes.Hidden;
            await implementor.SetHiddenAttributeAsync(currentUser, resourcePath, bolIsHidden);

            // Runs after the hidden update. If this call throws, the hidden change has already
            // been applied while the propstat reports the error.
            var bolIsReadOnly = (fileAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
            await implementor.SetReadOnlyAttributeAsync(currentUser, resourcePath, bolIsReadOnly);

            await PropStatSerilization.SerializeAsync(ww, HttpStatusCode.OK, Properties.Resources.ResourceAttributeSetSuccess, "win32fileattributes");
         }
         catch (DAVException ex)
         {
            await PropStatSerilization.SerializeAsync(ww, ex.HttpStatusCode, ex.Message, "win32fileattributes");
         }
      }
   }

   /// <summary>
   /// Serves PROPPATCH for both collections and entries, as the two flags below declare.
   /// </summary>
   public class PropPatchHandler : IDavHandler
   {
      private readonly IDAVImplementor implementor;
      public string HttpMethod => "PROPPATCH";
      public bool IsCollectionHandler => true;
      public bool IsEntryHandler => true;

      public PropPatchHandler(IDAVImplementor implementor)
      {

         this.implementor = implementor;
      }

      /// <summary>
      /// Returns 404 with an empty body for a missing resource and 207 Multi-Status with the
      /// written document otherwise. A DAVException from any step, including the existence check or
      /// building the request, becomes the response through FuncResponse.FromException.
      /// </summary>
      public async Task<IFuncResponse> RunAsync(HttpContext context, CancellationToken cancellationToken)
      {
         try
         {
            var acceptType = context.GetAcceptType();
            var resourcePath = DavResourcePath.Create(context.GetRelativePath());
            var requestBody = await context.GetRequestBodyAsync();

            var exists = await implementor.ResourceExistsAsync(resourcePath);

            // Checked before any writing, so a missing resource gets a plain 404 rather than a
            // multistatus document.
            if (exists == ExistResult.None)
               return new FuncResponse(HttpStatusCode.NotFound, string.Empty, string.Empty, string.Empty);

            // Adjust resource path. Client may say to us that it's a entry resource path, but it's a collection and vice vera
            if (!resourcePath.IsCollectionPath && exists == ExistResult.Container)
               resourcePath = new DavCollectionPath(resourcePath.Value + "/");

            // Built from the adjusted path, so both the href and the implementor calls see the
            // trailing-slash collection form.
            var ppreq = new PropPatchRequest(acceptType, resourcePath, requestBody);

            // Sent only with the 207 response; the 404 and exception paths omit it.
            var headers = new Dictionary<string, string> { { "Ms-Author-Via", "DAV" } };

            // The output format follows the client's Accept type, and the same type is returned as
            // the content type. The writer is disposed at method exit, after ToString has captured
            // the body.
            using var ww = WebWriters.GetWriter(ppreq.AcceptType);
            await ww.WriteStartDocumentAsync("/res/proppatch.xslt");
            // Opens multistatus with the "D" prefix bound to "DAV:". The end calls below close
            // elements in reverse order of these starts; any mismatch would give a malformed
            // document.
            await ww.WriteStartObjectAsync("multistatus", false, "D", "DAV:", true);
            await ww.WriteStartArrayAsync("response");
            await ww.WriteStartObjectAsync("response", true);
            await ww.WriteElementStringAsync("href", ppreq.ResourcePath.Value);
            await ww.WriteStartArrayAsync("propstat");
            // Every propstat written by the setters lands in this open array, under the single
            // response for the href.
            await ProcessPropPatch.ResponseAsync(implementor, context.User, ppreq, ww);
            await ww.WriteEndArrayAsync();
            await ww.WriteEndObjectAsync();
            await ww.WriteEndArrayAsync();
            await ww.WriteEndObjectAsync();
            await ww.WriteEndDocumentAsync();

            // ToString is read only after WriteEndDocumentAsync, so the captured body is complete.
            return new FuncResponse(HttpStatusCode.MultiStatus, Properties.Resources.MultiStatusResponse, ww.ToString(), ppreq.AcceptType.AcceptTypeAsString(), headers);
         }
         catch (DAVException ex)
         {
            // Anything already written to the writer is discarded; the client receives only the
            // response built from the exception.
            return FuncResponse.FromException(ex);
         }

      }
   }
}
