/*
 * Resolves who owns a path under the users root. The users container itself and each document
 * directly inside it resolve to an empty user id, and any other path comes back as a not-found
 * error in the Left value rather than being thrown.
 */
using System.Net;

using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Base.Properties;
using Obroren.Common;

using static Obroren.Base.Constants;
using static Obroren.Common.ResourcePathExtensions;

using LanguageExt;

namespace Obroren.PrincipalService
{
	/// <summary>
	/// Operation for getting the owners of a user resource.
	/// </summary>
	internal class UserGetOwner : IGetOwnerOperation
	{
		readonly IUserStore userStore;

		public UserGetOwner(IUserStore userStore)
		{
			this.userStore = userStore;
		}

		public Either<ObrorenException, UserId> Run(UserInfo? currentUser, ResourcePath resourcePath)
		{
			if (resourcePath.IsCollectionPath())
			{
				if (resourcePath == RootContainers.Users)
				{
					return new UserId(string.Empty);
				}

				return new ObrorenException(
					HttpStatusCode.NotFound,
					Resources.FolderNotFound);
			}

			// A document whose parent is not exactly the users root is reported as a missing
			// document rather than as ownerless.
			if (resourcePath.ParentPath() != RootContainers.Users)
			{
				return new ObrorenException(
					HttpStatusCode.NotFound,
					Resources.DocumentNotFound);
			}

			// Users are owned by nobody.

			return new UserId(string.Empty);
		}
	}
}
