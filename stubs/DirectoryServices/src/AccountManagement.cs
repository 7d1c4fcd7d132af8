// Stand-in for System.DirectoryServices.AccountManagement (Windows only): principals are read from the
// stand-in directory file (see StandInDirectory.cs). Only what Obroren.PrincipalService.NTLM's NTLM stores call is here.
namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType { Machine = 0, Domain = 1 }

    public enum IdentityType { SamAccountName = 0, Name = 1 }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType) : this(contextType, null, null) { }
        public PrincipalContext(ContextType contextType, string? name) : this(contextType, name, null) { }
        /// <summary>
        /// name and container are ignored here, while the real PrincipalContext uses them to pick
        /// the server and the container it binds to.
        /// </summary>
        public PrincipalContext(ContextType contextType, string? name, string? container) => Directory = StandInDirectory.Load();

        internal StandInDirectory Directory { get; }
        public void Dispose() { }
    }

    public class PrincipalSearchResult<T> : List<T>, IDisposable
    {
        public PrincipalSearchResult(IEnumerable<T> items) : base(items) { }
        public void Dispose() { }
    }

    public abstract class Principal : IDisposable
    {
        protected Principal(PrincipalContext context) => Context = context;
        public PrincipalContext Context { get; }
        public string? Name { get; set; }
        public string? SamAccountName { get; set; }
        public string? DisplayName { get; set; }
        public string? Description { get; set; }
        public void Dispose() { }
    }

    public class GroupPrincipal : Principal
    {
        public GroupPrincipal(PrincipalContext context) : base(context) { }

        internal GroupPrincipal(PrincipalContext context, string name) : base(context)
        {
            // Windows names domain groups "DOMAIN\Group"; the NTLM helper strips the prefix.
            Name = string.IsNullOrEmpty(context.Directory.Domain) ? name : context.Directory.Domain + "\\" + name;
            SamAccountName = name;
        }

        public static GroupPrincipal? FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            // identityType is ignored here, while the real FindByIdentity matches identityValue
            // according to the identity type it is given.
            var name = context.Directory.FindGroup(identityValue.Split('\\').Last());
            return name == null ? null : new GroupPrincipal(context, name);
        }
    }

    public class UserPrincipal : Principal
    {
        public UserPrincipal(PrincipalContext context) : base(context) { }

        internal UserPrincipal(PrincipalContext context, StandInUser user) : base(context)
        {
            Name = user.DisplayName ?? user.SamAccountName;
            SamAccountName = user.SamAccountName;
            DisplayName = user.DisplayName;
            GivenName = user.GivenName;
            Description = user.Description;
            EmailAddress = user.EmailAddress;
            Enabled = user.Enabled;
            Groups = user.Groups;
        }

        private List<string> Groups { get; } = new();
        public string? GivenName { get; set; }
        public string? EmailAddress { get; set; }
        public bool? Enabled { get; set; }

        public static UserPrincipal? FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            var user = context.Directory.FindUser(identityValue.Split('\\').Last().Split('@')[0]);
            return user == null ? null : new UserPrincipal(context, user);
        }

        public PrincipalSearchResult<Principal> GetGroups()
            => new(Groups.Select(g => (Principal)new GroupPrincipal(Context, g)));
    }

    public class PrincipalSearcher : IDisposable
    {
        public PrincipalSearcher(Principal queryFilter) => QueryFilter = queryFilter;
        public Principal QueryFilter { get; }

        /// <summary>The filter's type picks users or groups; its property values are not matched.</summary>
        public PrincipalSearchResult<Principal> FindAll()
        {
            var ctx = QueryFilter.Context;
            return QueryFilter is UserPrincipal
                ? new(ctx.Directory.Users.Select(u => (Principal)new UserPrincipal(ctx, u)))
                : new(ctx.Directory.AllGroups().Select(g => (Principal)new GroupPrincipal(ctx, g)));
        }

        public void Dispose() { }
    }
}
