/*
 * Reads, writes and removes one named property on a resource in storage. Each operation has an
 * authorized form and a form that skips the check by passing a null user. All six protected
 * methods forward to one of three private workers, which read from the property definition the
 * repository feature and privilege they need and the message to use when access is denied. Writes
 * and removals then reload the resource, so callers get its updated state. During writes and
 * removals, unexpected failures become a 500 ObrorenException, while reads let storage errors pass
 * through unchanged.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Obroren.Base;
using Obroren.Types;
using Obroren.Common;
using Obroren.Abstractions;
using Obroren.Functional;
using Microsoft.Extensions.Logging;
using Obroren.Storage.Abstractions;

namespace Obroren.Library.DataLayer.Operations
{
    using Properties = Obroren.Base.Properties;

    public abstract class PropertyOperations : ResourceOperation
    {
        private readonly IAuthorizationService _authorizationService;
        private readonly IReadAccessControlList _readAccessControlList;
        private readonly IGetResourceInfoOperation _getResourceOperation;
        /// <summary>
        /// Exposes the same resource-info operation the workers use to reload a resource, so
        /// derived classes can look up resources the same way.
        /// </summary>
        protected IGetResourceInfoOperation GetResourceInfoOperation
        {
            get
            {
                return this._getResourceOperation;
            }
        }

        public PropertyOperations(
            ILogger logger,
            IStorageService storage,
            IGetResourceInfoOperation getResourceOperation,
            IAuthorizationService authorizationService,
            IReadAccessControlList readAccessControlList) : base(logger, storage)
        {
            this._getResourceOperation = getResourceOperation;
            this._authorizationService = authorizationService;
            this._readAccessControlList = readAccessControlList;
        }

        /// <summary>
        /// Checks the caller's read privilege before the value is fetched.
        /// </summary>
        protected Task<string> GetPropertyAsync(IUserInfo currentUser, ResourcePath resourcePath, IResourcePropertyDef propertyDef)
        {
            return this.GetPropertyInternalAsync(currentUser, resourcePath, propertyDef);
        }

        protected Task<IResourceInfo> SetPropertyAsync(IUserInfo currentUser, ResourcePath resourcePath, IResourcePropertyDef propertyDef, IResourceProperty propertyValue)
        {
            return this.SetPropertyInternallyAsync(currentUser, resourcePath, propertyDef, propertyValue);
        }

        protected Task<IResourceInfo> RemovePropertyAsync(IUserInfo currentUser, ResourcePath resourcePath, IResourcePropertyDef propertyDef)
        {
            return this.RemovePropertyInternallyAsync(currentUser, resourcePath, propertyDef);
        }

        /// <summary>
        /// These three pass null as the user, which makes the worker skip the authorization step
        /// entirely.
        /// </summary>
        protected Task<string> GetPropertyWithoutAuthorizationAsync(ResourcePath resourcePath, IResourcePropertyDef propertyDef)
        {
            return this.GetPropertyInternalAsync(null, resourcePath, propertyDef);
        }

        protected Task<IResourceInfo> SetPropertyWithoutAuthorizationAsync(ResourcePath resourcePath, IResourcePropertyDef propertyDef, IResourceProperty propertyValue)
        {
            return this.SetPropertyInternallyAsync(null, resourcePath, propertyDef, propertyValue);
        }

        protected Task<IResourceInfo> RemovePropertyWithoutAuthorizationAsync(ResourcePath resourcePath, IResourcePropertyDef propertyDef)
        {
            return this.RemovePropertyInternallyAsync(null, resourcePath, propertyDef);
        }

        private async Task<string> GetPropertyInternalAsync(IUserInfo currentUser, ResourcePath resourcePath, IResourcePropertyDef propertyDef)
        {
            // A path with no parent yields an empty string instead of a lookup, so an empty result
            // can mean either no value or not applicable.
            if (resourcePath.ParentPath() == null)
                return string.Empty;

            // An unsupported repository feature also returns empty here, whereas set and remove
            // throw 412 in the same case.
            if (!this.Storage.IsRepositorySupport(resourcePath.GetRoot(), propertyDef.RequiredRepositoryFeatureForGet))
                return string.Empty;

            // 권한 조사
            if(currentUser != null)
            {
                // HasRightAsync gets the owner lookup and the ACL reader as delegates, plus the
                // read privilege this definition requires; a false result becomes 403 with the
                // definition's own message.
                if (!await this._authorizationService.HasRightAsync(currentUser, resourcePath, this.GetOwnerAsync,
                this._readAccessControlList.ReadResourceAclAsync, propertyDef.RequiredPrivilegeForGet))
                    throw new ObrorenException(HttpStatusCode.Forbidden, propertyDef.ForbiddenMessageForGet);
            }            

            // The value is looked up by the string form of the property name, and there is no
            // try/catch here, so storage errors reach the caller as they are.
            return await this.Storage.GetPropertyValueAsync(resourcePath, propertyDef.Name.ToString());
        }

        private async Task<IResourceInfo> SetPropertyInternallyAsync(IUserInfo currentUser, ResourcePath resourcePath, IResourcePropertyDef propertyDef, IResourceProperty propertyValue)
        {
            // Every exception other than ObrorenException becomes a 500 ObrorenException; the
            // rethrow below keeps the 412 and 403 raised here from being wrapped.
            try
            {
                if(!this.Storage.IsRepositorySupport(resourcePath.GetRoot(), propertyDef.RequiredRepositoryFeatureForSet))
                {
                    var message = $"{Properties.Resources.ResourcePropertiesCannotbeChangeInthisRepo} Property Name : {propertyDef.Name}";
                    throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.Missing_Something, message);
                }

                if(currentUser != null)
                {
                    if (!await this._authorizationService.HasRightAsync(currentUser, resourcePath, this.GetOwnerAsync,
               this._readAccessControlList.ReadResourceAclAsync, propertyDef.RequiredPrivilegeForSet))
                        throw new ObrorenException(HttpStatusCode.Forbidden, propertyDef.ForbiddenMessageForSet);
                }                

                // The property value is stored as its ToString() text.
                await this.Storage.SetPropertyValueAsync(resourcePath, propertyDef.Name, propertyValue.ToString());
                // The resource is reloaded without an authorization check, so the result shows the
                // new value; a non-Obroren exception thrown while unwrapping is wrapped by the
                // catch below.
                return (await this._getResourceOperation.InternalRunAsync(resourcePath)).ValueOrThrow();
            }
            catch (ObrorenException)
            {
                throw;
            }
            catch(Exception ex)
            {
                // Only the original exception's message is kept in the text; the exception object
                // itself is not attached.
                var message = $"Server error occured while setting {propertyDef.Name} property to the resource.\n{Properties.Resources.ServerErrrorOccured}\n{ex.Message}";
                throw new ObrorenException(HttpStatusCode.InternalServerError, AppErrorCode.InternalServerError, message);
            }
        }

        private async Task<IResourceInfo> RemovePropertyInternallyAsync(IUserInfo currentUser, ResourcePath resourcePath, IResourcePropertyDef propertyDef)
        {
            try
            {
                // This mirrors SetPropertyInternallyAsync, but it checks the remove-specific
                // feature, privilege and forbidden message.
                if (!this.Storage.IsRepositorySupport(resourcePath.GetRoot(), propertyDef.RequiredRepositoryFeatureForRemove))
                {
                    var message = $"{Properties.Resources.ResourcePropertiesCannotbeRemovedInthisRepo} Property Name : {propertyDef.Name}";
                    throw new ObrorenException(HttpStatusCode.PreconditionFailed, AppErrorCode.Missing_Something, message);
                }

                if(currentUser != null)
                {
                    if (!await this._authorizationService.HasRightAsync(currentUser, resourcePath, this.GetOwnerAsync,
                this._readAccessControlList.ReadResourceAclAsync, propertyDef.RequiredPrivilegeForRemove))
                        throw new ObrorenException(HttpStatusCode.Forbidden, propertyDef.ForbiddenMessageForRemove);
                }                

                await this.Storage.RemovePropertyAsync(resourcePath, propertyDef.Name);

                // The resource is reloaded after removal, so the returned info no longer carries
                // the property.
                return (await this._getResourceOperation.InternalRunAsync(resourcePath)).ValueOrThrow();
            }
            catch (ObrorenException)
            {
                throw;
            }
            catch (Exception ex)
            {
                var message = $"Server error occured while removing {propertyDef.Name} property to the resource.\n{Properties.Resources.ServerErrrorOccured}\n{ex.Message}";
                throw new ObrorenException(HttpStatusCode.InternalServerError, AppErrorCode.InternalServerError, message);
            }
        }
    }
}
