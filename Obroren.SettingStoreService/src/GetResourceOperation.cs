/*
 * Builds Entry and Container objects that describe stored settings from the information kept in
 * storage. The Run overloads that take a user check for the administrative role first, then fall
 * through to the path-only Run overloads. Those overloads throw NotFound for a missing path and
 * otherwise map the storage info tuple onto the result object. The GetResource overloads wrap the
 * same work and turn any ObrorenException into the Left side of an Either, so callers can choose
 * between exceptions and Either results.
 */
using System.Net;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using LanguageExt;

namespace Obroren.SettingStoreService
{
    /// <summary>
    /// Summary description for GetResourceOperation
    /// </summary>
    internal class GetResourceOperation : IGetResourceOperation
    {
        private readonly IStorageService storage;
        private readonly ISecurity _securityService;

        public GetResourceOperation(IStorageService storage, ISecurity securityService)
        {
            this.storage = storage;
            _securityService = securityService;
        }

        /// <summary>
        /// The role check and the not-found check both throw ObrorenException inside Run, so both
        /// come back here as Left.
        /// </summary>
        public Either<ObrorenException, IEntry> GetResource(UserInfo currentUser, EntryPath resourcePath)
        {
            try
            {
                return Either<ObrorenException, IEntry>.Right(Run(currentUser, resourcePath));
            }
            catch (ObrorenException exception)
            {
                return exception;
            }
        }

        /// <summary>
        /// Like the entry overload, this one catches, so Forbidden and NotFound come back as
        /// Left.
        /// </summary>
        public Either<ObrorenException, IContainer> GetResource(UserInfo currentUser, ContainerPath resourcePath)
        {
            try
            {
                if (_securityService.HasAdministrativeRole(currentUser) == false)
                    throw new ObrorenException(HttpStatusCode.Forbidden, Resources.AccessForbiddenForReadOnSource);
                // The role check runs inline here rather than through Run(user, path), but it
                // gives the same Forbidden error.
                return Either<ObrorenException, IContainer>.Right(Run(resourcePath));
            }
            catch (ObrorenException exception)
            {
                return exception;
            }
        }

        /// <summary>
        /// This overload throws instead of returning Either; GetResource(user, EntryPath) wraps it
        /// to catch those errors.
        /// </summary>
        public IEntry Run(UserInfo currentUser, EntryPath entryPath)
        {
            if (_securityService.HasAdministrativeRole(currentUser) == false)
                throw new ObrorenException(HttpStatusCode.Forbidden, Resources.AccessForbiddenForReadOnSource);

            return Run(entryPath);
        }

        public IContainer Run(UserInfo currentUser, ContainerPath containerPath)
        {
            if (_securityService.HasAdministrativeRole(currentUser) == false)
                throw new ObrorenException(HttpStatusCode.Forbidden, Resources.AccessForbiddenForReadOnSource);

            return Run(containerPath);

        }

        /// <summary>
        /// The path-only GetResource overloads skip the role check entirely; only existence is
        /// tested.
        /// </summary>
        public Either<ObrorenException, IEntry> GetResource(EntryPath entryPath)
        {
            try
            {
                return Either<ObrorenException, IEntry>.Right(Run(entryPath));
            }
            catch (ObrorenException exception)
            {
                return exception;
            }
        }

        public Either<ObrorenException, IContainer> GetResource(ContainerPath containerPath)
        {
            try
            {
                return Either<ObrorenException, IContainer>.Right(Run(containerPath));
            }
            catch (ObrorenException exception)
            {
                return exception;
            }
        }

        public IEntry Run(EntryPath entryPath)
        {
            // Existence is checked before GetResourceInfo, so a missing path becomes a NotFound
            // ObrorenException rather than whatever storage would do for it.
            if (!storage.IsExists(entryPath)) throw new ObrorenException(HttpStatusCode.NotFound, Resources.ResourceNotFound);
            // The storage tuple lists the last-modified date before the creation date, but the
            // Entry constructor takes creation first. The names here keep that swap straight, and
            // the reordering must be kept if either order changes.
            var (resourcePath,lastModifiedDate, creationDate, isReadOnly, isHidden,fileSize,checkSum) = storage.GetResourceInfo(entryPath);
            return new Entry(entryPath, creationDate, lastModifiedDate, isReadOnly, isHidden, fileSize, checkSum);
        }

        public IContainer Run(ContainerPath containerPath)
        {
            if (!storage.IsExists(containerPath)) throw new ObrorenException(HttpStatusCode.NotFound, Resources.ResourceNotFound);
            // Same tuple as for entries, but a Container takes no size or checksum, so those two
            // values are discarded.
            var (resourcePath, lastModifiedDate, creationDate, isReadOnly, isHidden, fileSize, checkSum) = storage.GetResourceInfo(containerPath);
            return new Container(containerPath, creationDate, lastModifiedDate, isReadOnly, isHidden);
        }
    }
}
