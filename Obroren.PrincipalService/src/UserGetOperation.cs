using System;
using System.Net;

using Obroren.Abstractions;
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
	/// Operation for getting users from the user store.
	/// </summary>
	internal class UserGetOperation : IGetResourceOperation
	{
		readonly IUserStore userStore;

		public UserGetOperation(IUserStore userStore)
		{
			this.userStore = userStore;
		}

		/// <summary>
		/// Gets a resource specified by the resource path.
		/// </summary>
		/// <param name="entryPath">The entry path to the resource.</param>
		/// <returns>A result of the resource specified by the resource path OR an exception.</returns>
		public Either<ObrorenException, IEntry> GetResource(EntryPath entryPath)
		{
			try
			{
				// A null caller skips the guest shortcut and the "current" alias, so only ids in
				// the store resolve. The cast to the concrete type lets the implicit conversion to
				// Either apply, which C# does not do from an interface type. Only
				// ObrorenException becomes Left; other exceptions propagate.
				return (Entry)GetUser(null, entryPath);
			}
			catch (ObrorenException exception)
			{
				return exception;
			}
		}

		/// <summary>
		/// Gets a container specified by the container path.
		/// </summary>
		/// <param name="containerPath">The container path.</param>
		/// <returns>The result of the resource specified by the resource path OR an exception.</returns>
		public Either<ObrorenException, IContainer> GetResource(ContainerPath containerPath)
		{
			try
			{
				return (Container)GetUsersDirectory(currentUser: null, containerPath);
			}
			catch (ObrorenException exception)
			{
				return exception;
			}
		}

		public Either<ObrorenException, IEntry> GetResource(UserInfo currentUser, EntryPath resourcePath)
		{
			try
			{
				return (Entry)GetUser(currentUser, resourcePath);
			}
			catch (ObrorenException exception)
			{
				return exception;
			}
		}

		public Either<ObrorenException, IContainer> GetResource(UserInfo currentUser, ContainerPath containerPath)
		{
			try
			{
				return (Container)GetUsersDirectory(currentUser, containerPath);
			}
			catch (ObrorenException exception)
			{
				return exception;
			}
		}

		public IEntry Run(EntryPath entryPath)
		{
			return GetUser(currentUser: null, entryPath);
		}

		public IContainer Run(ContainerPath containerPath)
		{
			return GetUsersDirectory(currentUser: null, containerPath);
		}

		public IEntry Run(UserInfo currentUser, EntryPath entryPath)
		{
			return GetUser(currentUser, entryPath);
		}

		public IContainer Run(UserInfo currentUser, ContainerPath containerPath)
		{
			return GetUsersDirectory(currentUser, containerPath);
		}

		/// <summary>
		/// Gets the users directory (it is virtualized.)
		/// </summary>
		/// <param name="currentUser">The user accessing the resource. Users can only access their own containers.</param>
		/// <param name="containerPath">The collection path.</param>
		/// <returns>The user container or exception.</returns>
		/// <exception cref="ObrorenException">Throws document exceptions.</exception>
		IContainer GetUsersDirectory(
			UserInfo currentUser,
			ContainerPath containerPath)
		{
			// Only the exact users root matches, ignoring case. "/users" without the trailing
			// slash, or any subfolder, is not found. The caller is not consulted.
			if (containerPath.Value.Equals("/users/", StringComparison.OrdinalIgnoreCase))
			{
				return new Container(containerPath);
			}

			throw new ObrorenException(
				HttpStatusCode.NotFound,
				Resources.FolderNotFound);
		}

		/// <summary>
		/// Gets the user entry for the specified user (this is virtualized).
		/// </summary>
		/// <param name="currentUser">The user info.</param>
		/// <param name="entryPath">The user document.</param>
		/// <returns>The user entry or exception.</returns>
		/// <exception cref="ObrorenException">Throws document exceptions.</exception>
		IEntry GetUser(UserInfo? currentUser, EntryPath entryPath)
		{
			// A guest always gets its own entry whatever path was asked for, with no store lookup.
			// The prefix test ignores case.
			if (currentUser is not null
				&& currentUser.UserId.ToString().StartsWith("guest-", StringComparison.OrdinalIgnoreCase))
			{
				// Return a pseudo-result. Guests are pseudo-entities...
				return new Entry(new EntryPath("/users/" + (string)currentUser.UserId));
			}

			// With a null caller, "current" is not an alias and is looked up in the store as an
			// ordinary id.
			if (IsCurrentUser(entryPath) && currentUser is not null)
			{
				return new Entry(new EntryPath($"/users/{currentUser.UserId}"));
			}

			// The parent folder is not checked here, so any path whose resource name is a stored
			// id resolves.
			UserId userId = new(entryPath.ResourceName());

			if (userStore.Exists(userId))
			{
				// The returned path is always rebuilt under /users/, not echoed from the request.
				return new Entry(new EntryPath($"/users/{userId}"));
			}

			throw new ObrorenException(
				HttpStatusCode.NotFound,
				Resources.UserNotFound);
		}

		/// <summary>
		/// The 'current' user is always a resource in the users container, even when the 'currentUser' param is null.
		/// </summary>
		/// <param name="resourcePath">The resource path.</param>
		/// <returns>True if it is a 'current' user. False otherwise.</returns>
		bool IsCurrentUser(EntryPath resourcePath)
		{
			// Collection paths are excluded, so "/users/current/" is not the current user.
			return !resourcePath.IsCollectionPath()
				&& resourcePath.ParentPath() == RootContainers.Users
				&& resourcePath.ResourceName().Equals("current", StringComparison.OrdinalIgnoreCase);
		}
	}
}
