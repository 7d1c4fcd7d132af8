/*
 * Bundles the operations that expose users as a virtual resource tree. The constructor builds each
 * supported operation once, and most of them share the same user store instance; callers then
 * reach the operations through the properties. Operations with no meaning for users throw
 * NotSupportedException from both getter and setter, so even reading them fails. Disposal only
 * records that it happened, and the class releases no resources of its own.
 */
using System;

using Obroren.Base.Interfaces;

namespace Obroren.PrincipalService
{
	/// <summary>
	/// A made for purpose service managing users.
	/// </summary>
	public class UserStoreService : IDCServices, IDisposable
	{
		/// <summary>
		/// Every operation is created here, in this one place, so a store or security service
		/// passed in is fixed for the life of the service unless a property is later replaced. The
		/// ETag and put-version operations take no dependencies.
		/// </summary>
		public UserStoreService(IUserStore userStore, ISecurity securityService)
		{
			SecurityService = securityService;
			PutNewOperation = new UserCreateOperation(userStore);
			GetResourceOperation = new UserGetOperation(userStore);
			ResourceExistsOperation = new UserExistsOpration(userStore);
			GetSubResourcesOperation = new GetUsersOperation(userStore);
			DeleteOperation = new UserDeleteOperation(userStore);
			GetMetaDataCollectionOperation = new UserGetMetaData(userStore);
			GetDescriptionOperation = new UserGetDescription(userStore);
			GetOwnerOperation = new UserGetOwner(userStore);
			GetLockInfoOperation = new UserGetLockInfo(userStore);
			// The access-control reader is the only operation built from the security service
			// rather than from the user store.
			ReadAccessControlList = new UserGetAccessControlList(securityService);
			GetContentOperation = new GetContentOperation(userStore);
			SetMetaOperation = new SetUserMetaOperation(userStore);
			GetETag = new GetUserETagOperation();
			PutVersionOperation = new UserPutVersionOperation();
		}

		/// <summary>
		/// Exposed alongside the access-control reader, which was built from the same instance.
		/// </summary>
		public ISecurity SecurityService { get; }


		/// <summary>
		/// The supported operations have public setters, so a caller can swap any of them after
		/// construction, and every later read of that property returns the replacement.
		/// </summary>
		public IPutNewOperation PutNewOperation { get; set; }

		public IGetResourceOperation GetResourceOperation { get; set; }

		public IResourceExistsOperation ResourceExistsOperation { get; set; }

		public IGetSubResourcesOperation GetSubResourcesOperation { get; set; }

		public IDeleteOperation DeleteOperation { get; set; }

		public IGetMetaDataCollectionOperation GetMetaDataCollectionOperation { get; set; }

		public IGetDescriptionOperation GetDescriptionOperation { get; set; }

		public IGetOwnerOperation GetOwnerOperation { get; set; }

		public IGetLockInfoOperation GetLockInfoOperation { get; set; }

		public IReadAccessControlList ReadAccessControlList { get; set; }

		public IGetContentOperation GetContentOperation { get; set; }

		public ISetMetaOperation SetMetaOperation { get; set; }

		public IGetETag GetETag { get; set; }

		public IPutVersionOperation PutVersionOperation { get; set; }

		/// <summary>
		/// These throw on both get and set, so code that probes which operations exist must catch
		/// NotSupportedException rather than test for null.
		/// </summary>
		public IRemoveMetaOperation RemoveMetaOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public ISearchOperation SearchOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public ILockOperation LockOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public IUnlockOperation UnlockOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public ICheckOutOperation CheckOutOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public ICheckInOperation CheckInOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public IUnCheckOutOperation UncheckoutOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public IGetVersionsOperation GetVersionsOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public ICopyOperation CopyOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public IMoveOperation MoveOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public ICreateCollectionOperation CreateCollectionOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public IRefreshLockOperation RefreshLockOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public ISetCreationDateOperation SetCreationDateOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public ISetDescriptionOperation SetDescriptionOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public ISetHiddenAttributeOperation SetHiddenAttributeOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public ISetReadOnlyAttributeOperation SetReadOnlyAttributeOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public ISetOwnerOperation SetOwnerOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public IWriteAccessControlList WriteAccessControlList { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public IEnableVersionControlOperation EnableVersionControlOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public IGetTitleOperation GetTitleOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public IRestoreOperation RestoreOperation { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

		#region IDisposable

		/// <summary>
		/// Set on the first Dispose call, so that later calls do nothing further.
		/// </summary>
		bool disposedValue;

		/// <summary>
		/// An override that calls this base method keeps the single-run guard. The disposing flag
		/// is ignored here, since there is nothing to release either way.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				disposedValue = true;
			}
		}

		// This code added to correctly implement the disposable pattern.
		public void Dispose()
		{
			// Do not change this code, put cleanup code in Dispose(bool disposing) above.
			Dispose(true);
		}

		#endregion
	}
}
