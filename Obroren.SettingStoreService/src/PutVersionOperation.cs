/*
 * Writes a setting's content for administrators. Run splits the existing entry's path into parent
 * container and name and passes them to the static WriteSettings. PutNewOperation calls that same
 * helper, so the role check and the write logic live in one place. A write removes any existing
 * entry at the target path and then creates it afresh, so no earlier content is kept.
 */
using System.IO;
using System.Net;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Storage.Abstractions;

namespace Obroren.SettingStoreService
{
    /// <summary>
    /// Summary description for PutVersionOperation
    /// </summary>
    internal class PutVersionOperation : IPutVersionOperation
    {
        private readonly IStorageService storage;
        private readonly ISecurity _securityService;

        public PutVersionOperation(IStorageService storage, ISecurity securityService)
        {
            this.storage = storage;
            _securityService = securityService;
        }
        

        /// <summary>
        /// Passing doc.Path.ParentPath() and doc.Path.ResourceName() rebuilds the same entry path
        /// inside WriteSettings, so the setting is rewritten in place.
        /// </summary>
        public void Run(UserInfo currentUser, IEntry doc, byte[] fileContent) => 
            WriteSettings(storage, _securityService, currentUser, doc.Path.ParentPath(), fileContent, doc.Path.ResourceName());

        /// <summary>
        /// The helper is static and takes storage and security as arguments, so PutNewOperation can
        /// call it without holding a PutVersionOperation instance.
        /// </summary>
        internal static void WriteSettings(IStorageService storage, ISecurity securityService, UserInfo currentUser, ContainerPath parentPath, byte[] fileContent, string settingName)
        {
            if (securityService.HasAdministrativeRole(currentUser) == false)
            {
                throw new ObrorenException(HttpStatusCode.Forbidden, Resources.AccessForbiddenForWritingSetting);
            }

            // The target path is built from the parent container and the setting name; settingName
            // is appended as given.
            var filePath = parentPath.AppendEntryName(settingName);

            // Deletion comes before creation because CreateFile is given a path that no longer
            // holds an entry. If CreateFile then fails, the old content is already gone.
            if (storage.IsEntryExists(filePath))
            {
                storage.DeleteFile(filePath);
            }

            storage.CreateFile(filePath, fileContent);
        }
    }
}
