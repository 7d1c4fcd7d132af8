/*
 * Users, roles and memberships are kept as plain filesystem entries under the store. Each user is
 * a file in /users/ and each role is a folder in /roles/. Membership is an empty file named after
 * the user inside the role's folder. Paths are built with ContainerPath and AppendEntryName or
 * AppendCollectionName, then turned into FileInfo or DirectoryInfo by GetFile or GetDirectory.
 * Failures are wrapped in a general Exception that carries the name involved, except the NotFound
 * PrincipalServiceException, which reaches callers unchanged. Listings hide names that start with
 * '.'.
 */
using System.Net;

using Obroren.PrincipalService.Abstractions;
using Obroren.Types;

namespace Obroren.PrincipalService.Internal;

public partial class PrincipalStoreIO
{
    /// <summary>
    /// Membership is the existence of the file /roles/{role}/{user}. The role folder is not checked
    /// on its own, so a role that does not exist simply reads as false.
    /// </summary>
    public Task<bool> IsRoleMemberExistsAsync(RoleId roleName, UserId userName)
    {
        var roleNameFull = new ContainerPath("/roles/");
        var roleMemberName = roleNameFull.AppendCollectionName((string)roleName);
        var memberUserName = roleMemberName.AppendEntryName((string)userName);
        return IsEntryExistsAsync(memberUserName);
    }

    /// <summary>
    /// Only the user file and its "{user}.obroren" property folder are removed. Membership files
    /// under /roles/ stay behind.
    /// </summary>
    public Task DeleteUser(UserId userName)
    {
        // None of these methods awaits anything. The work runs synchronously and the returned task
        // is already completed, so exceptions are raised at the call itself rather than when the
        // task is awaited.
        try
        {
            var userNameFull = new ContainerPath("/users/");
            var userPath = userNameFull.AppendEntryName((string)userName);
            var fileServiceUserPath = GetFile(userPath);
            // The user file is deleted before the property folder is looked at. When the user file
            // is missing, the NotFound exception is thrown and any property folder is left
            // untouched.
            if (fileServiceUserPath.Exists)
                fileServiceUserPath.Delete();
            else
                throw new PrincipalServiceException(HttpStatusCode.NotFound, "User not found :" + userName.ToString());

            var fileServiceUserPathDir = PropertyFileDirectory(userPath);
            if (fileServiceUserPathDir.Exists)
                fileServiceUserPathDir.Delete(true);

            return Task.CompletedTask;
        }
        catch (PrincipalServiceException)
        {
            // Rethrown as it is so that the NotFound status reaches callers instead of being
            // wrapped by the general catch below.
            throw;
        }
        catch (Exception e)
        {
            throw new Exception("Principal Store IO - cannot delete user information : " + userName.ToString() + " \n" + e.Message, e);
        }

    }


    public Task DeleteRole(RoleId roleName)
    {
        try
        {
            var roleNameFull = new ContainerPath("/roles/");
            var roleRootPath = roleNameFull.AppendCollectionName((string)roleName);
            var roleRoot = GetDirectory(roleRootPath);
            // Delete(true) removes the role folder together with every member file inside it, so
            // deleting a role also removes all of its memberships.
            if (roleRoot.Exists)
                roleRoot.Delete(true);
            else
                throw new PrincipalServiceException(HttpStatusCode.NotFound, "Role not found :" + roleName.ToString());

            return Task.CompletedTask;
        }
        catch (PrincipalServiceException)
        {
            throw;
        }
        catch (Exception e)
        {
            throw new Exception("Principal Store IO - cannot delete role information :" + roleName.ToString() + " \n" + e.Message, e);
        }
    }

    public Task RemoveRoleMember(RoleId roleName, UserId userName)
    {
        try
        {
            var roleNameFull = new ContainerPath("/roles/");
            var roleMemberName = roleNameFull.AppendCollectionName((string)roleName);
            var memberUserName = roleMemberName.AppendEntryName((string)userName);
            var userRole = GetFile(memberUserName);
            // Removing a member who is not in the role does nothing, whereas DeleteUser and
            // DeleteRole throw NotFound for a missing target.
            if (userRole.Exists)
                userRole.Delete();
            return Task.CompletedTask;
        }
        catch (Exception e)
        {
            throw new Exception($"Principal Store IO - cannot delete role member : {roleName} - {userName}\n" + e.Message, e);
        }

    }

    public Task AddRoleMember(RoleId roleName, UserId userName)
    {
        try
        {
            var roleNameFull = new ContainerPath("/roles/");
            var roleMemberName = roleNameFull.AppendCollectionName((string)roleName);
            var memberUserName = roleMemberName.AppendEntryName((string)userName);
            // Writing null creates an empty member file, or truncates one that already exists, so
            // adding the same member twice has no further effect. File.WriteAllText does not
            // create folders, so a role that was never created makes this throw, and the catch
            // below wraps the error.
            File.WriteAllText(GetFile(memberUserName).FullName, null);
            return Task.CompletedTask;
        }
        catch (Exception e)
        {
            throw new Exception($"Principal Store IO -cannot delete role member : {roleName} - {userName}\n" + e.Message, e);
        }

    }

    public Task<bool> IsUserExistsAsync(UserId userName)
    {
        try
        {
            var parentFolder = new ContainerPath("/users/");
            var userNameFull = parentFolder.AppendEntryName((string)userName);
            // Only a file counts as a user. A "{user}.obroren" property folder on its own does not
            // make the user exist.
            return Task.FromResult(GetFile(userNameFull).Exists);
        }
        catch (Exception e)
        {
            throw new Exception("Principal Store IO - cannot check the existing state :" + userName.ToString() + " \n" + e.Message, e);
        }
    }
    public Task<bool> IsRoleExistsAsync(RoleId roleName)
    {
        try
        {
            var parentFolder = new ContainerPath("/roles/");
            var roleNameFull = parentFolder.AppendCollectionName((string)roleName);
            // Roles are checked as folders, whereas IsUserExistsAsync checks users as files.
            return Task.FromResult(GetDirectory(roleNameFull).Exists);
        }
        catch (Exception e)
        {
            throw new Exception("Principal Store IO - cannot check the existing state :" + roleName.ToString() + " \n" + e.Message, e);
        }
    }


    public Task<IEnumerable<string>> GetRoleList()
    {
        try
        {
            var parentFolder = new ContainerPath("/roles/");
            // GetDirectories runs inside the try, but Select and Where are deferred. The '.'
            // filter only runs when the caller enumerates the result, which happens outside this
            // catch.
            return Task.FromResult(
                GetDirectory(parentFolder)
                    .GetDirectories()
                    .Select(dirInfo => dirInfo.Name)
                    .Where(dirName => dirName[0] != '.')
            );
        }
        catch (Exception e)
        {
            throw new Exception("Principal Store IO - cannot enumerate roles :/roles/ \n" + e.Message, e);
        }
    }

    internal Task CreateUserAsync(UserId userName)
    {
        try
        {
            var parentFolder = new ContainerPath("/users/");
            var userNameFull = parentFolder.AppendEntryName((string)userName);
            // Create returns an open stream, which must be disposed to release the handle. It also
            // truncates an existing user file to empty instead of failing.
            GetFile(userNameFull).Create().Dispose();
            return Task.CompletedTask;
        }
        catch (Exception e)
        {
            throw new Exception("Principal Store IO - cannot create role :" + userName.ToString() + " \n" + e.Message, e);
        }
    }

    internal Task CreateRoleAsync(RoleId roleName)
    {
        try
        {
            var parentFolder = new ContainerPath("/roles/");
            var roleNameFull = parentFolder.AppendCollectionName((string)roleName);
            // DirectoryInfo.Create does nothing if the folder already exists, so creating an
            // existing role leaves its members in place.
            GetDirectory(roleNameFull).Create();
            return Task.CompletedTask;
        }
        catch (Exception e)
        {
            throw new Exception("Principal Store IO - cannot create role :" + roleName.ToString() + " \n" + e.Message, e);
        }
    }


    /// <summary>
    /// Only files are listed. This leaves out the "{user}.obroren" property folders that sit next
    /// to each user file.
    /// </summary>
    public Task<IEnumerable<string>> GetUserList()
    {
        try
        {
            var parentFolder = new ContainerPath("/users/");
            return Task.FromResult(GetDirectory(parentFolder)
                .GetFiles().Select(fileInfo => fileInfo.Name)
                .Where(fileName => fileName[0] != '.')
            );
        }
        catch (Exception e)
        {
            throw new Exception("Principal Store IO - cannot enumerate users :/users/ \n" + e.Message, e);
        }
    }

    public Task<List<string>> GetRoleMembers(RoleId roleName)
    {
        try
        {
            var parentFolder = new ContainerPath("/roles/");
            var roleNameFull = parentFolder.AppendCollectionName(roleName.ToString());

            var roleFolder = GetDirectory(roleNameFull);

            // A missing role gives an empty list rather than NotFound. ToList runs the query
            // inside the try, so errors during enumeration are wrapped here, unlike in GetRoleList
            // and GetUserList.
            return !roleFolder.Exists ? Task.FromResult(new List<string>()) :
                Task.FromResult(roleFolder
                .GetFiles().Select(fileInfo => fileInfo.Name)
                .Where(fileName => fileName[0] != '.')
                 .ToList()
            );
        }
        catch (Exception e)
        {
            throw new Exception("Principal Store IO - cannot enumerate role members :/users/ \n" + e.Message, e);
        }
    }
}
