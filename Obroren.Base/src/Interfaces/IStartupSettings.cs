namespace Obroren.Base.Interfaces
{
    /// <summary>
    /// Every member has a setter, so values can be filled in after construction. The two FromDomain
    /// flags are independent: roles and users may come from different sources.
    /// </summary>
    public interface IStartupSettings
    {
        /// <summary>
        /// Location to read existing document. this is fixed for now. 
        /// </summary>
        string DataLocation { get; set; }

        /// <summary>
        /// Index, settings, logs, plug-ins, cache and temp each have their own setting, separate
        /// from DataLocation.
        /// </summary>
        string IndexLocation { get; set; }

        string SettingsLocation { get; set; }

        string LogsLocation { get; set; }

        string PlugInsLocation { get; set; }

        string CacheLocation { get; set; }

        string TempLocation { get; set; }

        /// <summary>
        /// I=Integrated Windows Authentication, B=BasicAuthentication, O=OpenIdConnect
        /// </summary>
        string AuthenticationType { get; set; }

        /// <summary>
        /// if it's true, role management done by 3rd part domain server, and if it's
        ///  false, role management is done locally by application
        /// </summary>
        bool RoleManagementFromDomain { get; set; }

        /// <summary>
        /// if it's true, user management done by 3rd part domain server, and if it's
        /// if it's false, user management done by application locally.
        /// </summary>
        bool UserManagementFromDomain { get; set; }

        /// <summary>
        /// used if the group in 3rd part domain 
        /// is named with a value different than the default.
        /// </summary>
        string AdministratorsGroupName { get; set; }

        /// <summary>
        /// used if the group in 3rd part domain is 
        ///    named with a value different than the default
        /// </summary>
        string AdministratorAccountName { get; set; }

        /// <summary>
        /// Filter used when a domain is specified to retrieve users. 
        /// The Descriptor must be in LDAP format, without line breaks or extra white space.
        ///   Surround each attribute with parentheses, and one or more adjacent attribute=value 
        ///   statements with parentheses representing and/or/not operators. 
        ///   For example, (&(objectClass=user)(|(samaccountname=smith)(samaccountname=doe))) 
        /// </summary>
        string UserFilter { get; set; }
    }
}
