/*
 * Creates a setting from uploaded content, either as a byte array or as a temporary file read from
 * disk. Both overloads hand over to PutVersionOperation.WriteSettings, which performs the role
 * check and the replace-or-create write. So creating a setting and writing a new version of one
 * follow the same path.
 */
using System.IO;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Storage.Abstractions;

namespace Obroren.SettingStoreService
{
    /// <summary>
    /// Summary description for PutNewOperation
    /// </summary>
    internal class PutNewOperation : IPutNewOperation
    {
        private readonly IStorageService storage;
        private readonly ISecurity _securityService;
        
        public PutNewOperation(IStorageService storage, ISecurity securityService)
        {
            this.storage = storage;
            _securityService = securityService;
        }
        
        void IPutNewOperation.Run(UserInfo currentUser, Abstractions.IContainer parentResource, byte[] fileContent,
            string documentName, bool overWrite, string desc)
        {
            // The overWrite and desc arguments are not passed on, so an existing setting with the
            // same name is replaced regardless of overWrite.
            PutVersionOperation.WriteSettings(storage, _securityService, currentUser, parentResource.Path, fileContent, documentName);
        }

        void IPutNewOperation.Run(UserInfo currentUser, Abstractions.IContainer parentResource,
            string tempFilefullPath, string documentName, bool overWrite, string desc)
        {
            // The whole temporary file is read into memory before the role check runs in
            // WriteSettings. A missing or unreadable file therefore fails here with an IO
            // exception, not with Forbidden.
            PutVersionOperation.WriteSettings(storage, _securityService, currentUser, parentResource.Path, File.ReadAllBytes(tempFilefullPath), documentName);
        }
    }
}
