/*
 * Shared principal constants: reserved user ids, two date format patterns, a metadata namespace
 * prefix, and principal names with their URI forms. BuiltInUser wraps four of the PrincipalNames
 * strings as UserId values. Most PrincipalURI entries are UsersRoot followed by a PrincipalNames
 * value, while Administrator has no URI form.
 */
namespace Obroren.PrincipalService.Abstractions;

using System.Collections.Generic;
using Obroren.Types;

public static class Constants
{
    /// <summary>
    /// Its items are the BuiltInUser instances themselves, so it holds the four ids guest, all,
    /// owner and authenticated.
    /// </summary>
    public static List<UserId> UnAuthenticableUsers = new() 
    { 
        BuiltInUser.Guest, 
        BuiltInUser.All, 
        BuiltInUser.Owner, 
        BuiltInUser.Auhenticated
    };
    
    public static class BuiltInUser
    {
        public static UserId Guest = new UserId("guest");
        public static UserId All = new UserId("all");
        public static UserId Owner = new UserId("owner");
        public static UserId Auhenticated = new UserId("authenticated");
    }

    // http://msdn.microsoft.com/en-us/library/ewy2t5e0(v=vs.110).aspx
    public static class FormatPatterns
    {
        public const string SortableStdDatePattern = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Unlike the sortable pattern, this one has no spaces or colons, and zz appends the signed
        /// hour offset such as +02 or -05.
        /// </summary>
        public const string UniversalDatePattern = "yyyy-MM-dd-HH-mm-sszz";
    }

    public static class NameSpacePrefix
    {
        public const string META_NS_PREFIX = "meta.";
    }

    public static class PrincipalNames
    {
        public const string All = "all";
        public const string Owner = "owner";
        public const string AllAuthenticatedUsers = "authenticated";
        public const string Guest = "guest";
        public const string CurrentUser = "current";
        public const string Administrator = "administrator";
    }
    
    public static class PrincipalURI
    {
        /// <summary>
        /// Each single-user URI below is this root plus the matching PrincipalNames value, e.g.
        /// "/users/" + "guest".
        /// </summary>
        public const string UsersRoot = "/users/";
        public const string RolesRoot = "/roles/";
        public const string All = "/users/all";
        public const string Owner = "/users/owner";
        public const string AllAuthenticatedUsers = "/users/authenticated";
        public const string Guest = "/users/guest";
        public const string CurrentUser = "/users/current";
    }
    
}
