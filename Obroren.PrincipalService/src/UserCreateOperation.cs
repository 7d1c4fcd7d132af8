/*
 * Creates a user when a new document is put into the users container, taking the user's name from
 * the document name. Both overloads ignore the uploaded bytes or temp file, the parent container,
 * the overwrite flag and the description, so no content reaches the store.
 */
using Obroren.Base;
using Obroren.Base.Interfaces;
using System.Collections.Generic;

namespace Obroren.PrincipalService
{
    internal class UserCreateOperation : IPutNewOperation
    {
        private readonly IUserStore userStore;

        public UserCreateOperation(IUserStore userStore)
        {
            this.userStore = userStore;
        }

        void IPutNewOperation.Run(UserInfo currentUser, Abstractions.IContainer parentResource, byte[] fileContent, string documentName, bool overWrite, string desc)
        {
            Dictionary<string, string> parms = new Dictionary<string, string>();
            // Besides the name, the UserInfo constructor gets fixed values: true, null and an
            // empty dictionary. The store receives the caller along with the new user.
            var theUser = new UserInfo(documentName, true, null, parms);
            userStore.CreateUser(currentUser, theUser);
        }

        void IPutNewOperation.Run(UserInfo currentUser, Abstractions.IContainer parentResource, string tempFilefullPath, string documentName, bool overWrite, string desc)
        {
            Dictionary<string, string> parms = new Dictionary<string, string>();
            var theUser = new UserInfo(documentName, true, null, parms);
            userStore.CreateUser(currentUser, theUser);
        }
    }
}
