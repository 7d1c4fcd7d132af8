using System.Net;

using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Base.Properties;
using Obroren.Common;

namespace Obroren.PrincipalService
{
	/// <summary>
	/// Operation that supports adding versions to an existing or new document.
	/// </summary>
	internal class UserPutVersionOperation : IPutVersionOperation
	{
		public UserPutVersionOperation()
		{
		}

		/// <summary>
		/// Always throws, whatever the arguments, so a user entry never receives a new version.
		/// </summary>
		public void Run(UserInfo currentUser, IEntry doc, byte[] fileContent)
		{
			// Account name is already in use.

			throw new ObrorenException(
				HttpStatusCode.BadRequest,
				Resources.UserAlreadyExists);
		}
	}
}
