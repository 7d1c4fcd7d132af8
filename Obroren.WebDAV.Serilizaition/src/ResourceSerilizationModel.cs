/*
 * Holds one resource's data for Serialization.SerializeAsync, which writes each optional result
 * only when it is not null. Info and the content type are set by the constructor; the remaining
 * members are filled in by the caller.
 */
using Obroren.Functional;
using Obroren.WebDAV.Abstractions;
using System.Collections.Generic;

namespace Obroren.WebDAV.Serilizaition
{
    public class ResourceSerilizationModel
    {         
        public IDavResourceInfo Info { get; init; }        
        public string ContentType { get; init; }        
        public Result<string> DescriptionResult { get; init; }        
        public Result<string> OwnerResult { get; init; }        
        public IDavLockInfo LockInfoResult { get; init; }        
        public Result<IEnumerable<IACE>> AccessControlListResult { get; init; }        
        public Result<Dictionary<string, Dictionary<string, object>>> MetaDataCollectionResult { get; init; }        
        public Result<IEnumerable<string>> CurrentUserPrivilegeSetResult { get; set; }        
        public IEnumerable<IDavPrivilege> SupportedPrivilegeSet;
        public ResourceSerilizationModel(IDavResourceInfo info, string contentType) {
            Info = info;
            // A null content type is stored as empty text, so getcontenttype is still written.
            ContentType = contentType ?? string.Empty;             
        }
    }

}
