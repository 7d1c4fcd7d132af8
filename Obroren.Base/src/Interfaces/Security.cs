using Obroren.Abstractions;
using Obroren.Common;

namespace Obroren.Base.Interfaces;

/// <summary>
/// Definition of built in roles
/// </summary>
public interface IBuiltInRole
{
    /// <summary>
    /// A role is exposed both by name and in URI form, so comparisons must use the matching form.
    /// </summary>
    string AdministratorsURI { get; }

    string Administrators { get; }

    string[] List { get; }
}

/// <summary>
/// Built in user names definition
/// </summary>
public interface IBuiltInUser
{
    string Guest { get; }

    string All { get; }

    string Owner { get; }

    string Auhenticated { get; }

    string Administrator { get; }

    string AdministratorURI { get; }

    string[] List { get; }
}

/// <summary>
/// Defines security services for role and user role and  access controls
/// </summary>
public interface ISecurity
{
    /// <summary>
    /// Built-in user and role names are read through these properties rather than fixed in this
    /// interface.
    /// </summary>
    IBuiltInUser BuiltInUser { get; }

    IBuiltInRole BuiltInRole { get; }

    /// <summary>
    /// Grant all access to administrators
    /// </summary>
    AccessControlElement AdministratorsAllGranted { get; }

    /// <summary>
    /// Concrete AccessControlElement here, while ACL lists elsewhere use IAccessControlElement.
    /// </summary>
    AccessControlElement AuthenticatedListGranted { get; }

    /// <summary>
    /// Check if he user or any of his roles have an administraive role
    /// else generated an application exception
    /// </summary>
    void CheckRoleForAction(UserAction actionType, UserInfo userInfo);

    /// <summary>
    /// Is this an administrator user
    /// </summary>
    bool HasAdministrativeRole(UserInfo userInfo);
}
