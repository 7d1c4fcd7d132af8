/*
 * Holds the fixed paths, names and strings shared across the base library. The root container
 * paths are defined twice: as ContainerPath objects in RootContainers and as plain strings in
 * DirectoryNames. A change to one set must therefore be mirrored in the other. The path arrays
 * group those containers for other code, the principal and privilege names give the text forms
 * used in access control entries, and PrivilegeStatus holds the one-character grant flags.
 */
using Obroren.Types;

namespace Obroren.Base
{
  public static class Constants
  {
    /// <summary>
    /// Matches the slash that begins and ends each container path below.
    /// </summary>
    public const char DirectorySeperator = '/';

    /// <summary>
    /// Has the same members as NoLogPaths, but the two are separate arrays, so one can change
    /// without the other.
    /// </summary>
    public static readonly ContainerPath[] ReadGrantedPaths =
    {
      RootContainers.App,
      RootContainers.ui,
      RootContainers.Res
    };

    public static readonly ContainerPath[] NoLogPaths =
    {
      RootContainers.App,
      RootContainers.ui,
      RootContainers.Res
    };

    /// <summary>
    /// Each path begins and ends with a slash, and App maps to /docuapp/.
    /// </summary>
    public static class RootContainers
    {
      public static readonly ContainerPath Root = new ContainerPath("/");
      public static readonly ContainerPath App = new ContainerPath("/docuapp/");
      public static readonly ContainerPath Trash = new ContainerPath("/trash/");
      public static readonly ContainerPath ui = new ContainerPath("/ui/");
      public static readonly ContainerPath Roles = new ContainerPath("/roles/");
      public static readonly ContainerPath Users = new ContainerPath("/users/");
      public static readonly ContainerPath Res = new ContainerPath("/res/");
      public static readonly ContainerPath Settings = new ContainerPath("/settings/");
    }

    public static class SpecialFolderNames
    {
      /// <summary>
      /// Lists every root container except Root itself.
      /// </summary>
      public static readonly ContainerPath[] SearchExclusionList =
      {
        RootContainers.Trash,
        RootContainers.ui,
        RootContainers.Roles,
        RootContainers.Users,
        RootContainers.Res,
        RootContainers.Settings,
        RootContainers.App
      };

      public static readonly ContainerPath[] NotDeleteableRepos =
      {
        RootContainers.Res,
        RootContainers.App,
        RootContainers.Trash
      };

      public static readonly ContainerPath[] PrincipalPaths =
      {
        RootContainers.Roles,
        RootContainers.Users
      };

      public static readonly ContainerPath[] TrashPath =
      {
        RootContainers.Trash
      };
    }

    public static class AceFileNamePrefix
    {
      /// <summary>
      /// Lower-case prefixes of the older ACE text form. AccessControlElement.DeserializeV1 matches
      /// the same text while ignoring case and rewrites it to /users/ or /roles/.
      /// </summary>
      public const string Users = "users.";
      public const string Roles = "roles.";
    }

    public static class AppSettingStrings
    {
      public const string AdminPassword = "admin-password";
      public const string SMTP_Port = "smtp.port";
      public const string SMTP_Host = "smtp.host";
      public const string SMTP_enableSSL = "smtp.ssl";
      public const string SMTP_username = "smtp.username";
      public const string SMTP_password = "smtp.password";
      public const string SMTP_from = "smtp.from";
    }

    public static class DirectoryNames
    {
      public const string Root = "/";
      public const string Trash = "/trash/";
      public const string ui = "/ui/";
      public const string Roles = "/roles/";
      public const string Users = "/users/";
      public const string Res = "/res/";
      public const string Settings = "/settings/";
      public const string App = "/docuapp/";
      public const string Asterix = "*";
    }

    public static class MiscTexts
    {
      public const string MetaUser = "meta.user";
      public const string Password = "password";
      public const string Folder = "folder";
    }
    
    public static class PrincipalNames
    {
      public const string All = "all";
      public const string Owner = "owner";
      public const string AllAuthenticatedUsers = "authenticated";
      public const string Guest = "guest";
      public const string CurrentUser = "current";
    }
    
    public static class PrincipalURI
    {
      public const string UsersRoot = "/users/";
      public const string RolesRoot = "/roles/";
      
      /// <summary>
      /// Each URI is the users root plus the short name, so UsersRoot and guest give /users/guest.
      /// All five live under /users/, and none under /roles/.
      /// </summary>
      public const string All = UsersRoot + PrincipalNames.All;
      public const string Owner = UsersRoot + PrincipalNames.Owner;
      public const string AllAuthenticatedUsers = UsersRoot + PrincipalNames.AllAuthenticatedUsers;
      public const string Guest = UsersRoot + PrincipalNames.Guest;
      public const string CurrentUser = UsersRoot + PrincipalNames.CurrentUser;
    }

    public static class PrivilegeNames
    {
      /// <summary>
      /// Lower-case names, with hyphens joining the words of compound privileges such as read-acl.
      /// </summary>
      public const string Undefined = "undefined";
      public const string All = "all";
      public const string List = "list";
      public const string Add = "add";
      public const string Preview = "preview";
      public const string Read = "read";
      public const string ReadACL = "read-acl";
      public const string ReadContent = "read-content";
      public const string ReadProperties = "read-properties";
      public const string Write = "write";
      public const string WriteACL = "write-acl";
      public const string WriteProperties = "write-properties";
      public const string WriteContent = "write-content";
      public const string UnLock = "unlock";
      public const string Bind = "bind";
      public const string Unbind = "unbind";
      public const string ReadCurrentUserPrivilegeSet = "read-current-user-privilege-set";
    }

    public static class PrivilegeStatus
    {
      /// <summary>
      /// One-character flags that start a serialized ACE in both text forms. DeserializeV2 treats
      /// any first field other than + as denied.
      /// </summary>
      public const string Granted = "+";
      public const string Denied = "-";
    }
  }
}
