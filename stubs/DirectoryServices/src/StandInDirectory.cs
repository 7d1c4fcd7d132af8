// Stand-in for the Windows directory (Active Directory / local machine accounts) that Obroren.PrincipalService.NTLM's NTLM stores query.
// It reads users and groups from a JSON file whose path is set by the setting
// PrincipalServiceConfiguration:NtlmPrincipalServiceOptions:StandInDirectoryFile (AppContext data "Obroren.DirectoryStandIn").
// Shape: { "Domain": "OBROREN", "Users": [ { "SamAccountName", "Password", "DisplayName", "GivenName", "Description",
// "EmailAddress", "Enabled", "Groups": [ ... ] } ], "Groups": [ ... ] }. Domain and machine contexts see the same directory.
using System.Text.Json;

namespace System.DirectoryServices
{
    public class StandInUser
    {
        public string SamAccountName { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string? DisplayName { get; set; }
        public string? GivenName { get; set; }
        public string? Description { get; set; }
        public string? EmailAddress { get; set; }
        public bool? Enabled { get; set; } = true;
        public List<string> Groups { get; set; } = new();
    }

    public class StandInDirectory
    {
        public const string SettingName = "Obroren.DirectoryStandIn";
        public string Domain { get; set; } = string.Empty;
        public List<StandInUser> Users { get; set; } = new();
        public List<string> Groups { get; set; } = new();

        /// <summary>Read on every use, so changes to the file show at once. No file: an empty directory.</summary>
        public static StandInDirectory Load()
        {
            var file = AppContext.GetData(SettingName) as string;
            if (string.IsNullOrEmpty(file) || !File.Exists(file = System.IO.Path.Combine(AppContext.BaseDirectory, file))) return new StandInDirectory();
            return JsonSerializer.Deserialize<StandInDirectory>(File.ReadAllText(file), new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new StandInDirectory();
        }

        public StandInUser? FindUser(string name) => Users.FirstOrDefault(u => u.SamAccountName.Equals(name, StringComparison.OrdinalIgnoreCase));

        public string? FindGroup(string name) => Groups.Concat(Users.SelectMany(u => u.Groups)).FirstOrDefault(g => g.Equals(name, StringComparison.OrdinalIgnoreCase));

        public IEnumerable<string> AllGroups() => Groups.Concat(Users.SelectMany(u => u.Groups)).Distinct(StringComparer.OrdinalIgnoreCase);
    }

    public enum AuthenticationTypes { None = 0, Secure = 1 }

    public class PropertyValueCollection
    {
        public PropertyValueCollection(object? value) => Value = value;
        public object? Value { get; }
    }

    public class PropertyCollection
    {
        private readonly Dictionary<string, object?> _values;
        internal PropertyCollection(Dictionary<string, object?> values) => _values = values;
        /// <summary>
        /// A property name that is not present gives null here, while the real collection gives an
        /// empty PropertyValueCollection.
        /// </summary>
        public PropertyValueCollection? this[string propertyName] => _values.TryGetValue(propertyName, out var v) ? new PropertyValueCollection(v) : null;
    }

    /// <summary>
    /// "LDAP://host/RootDSE" answers defaultNamingContext; with credentials, NativeObject binds and a
    /// wrong password throws the logon-failure COMException (0x8007052E) as the Windows one does.
    /// </summary>
    public class DirectoryEntry : IDisposable
    {
        private readonly string? _username;
        private readonly string? _password;

        public DirectoryEntry(string path) : this(path, null, null, AuthenticationTypes.None) { }

        public DirectoryEntry(string path, string? username, string? password, AuthenticationTypes authenticationType)
        {
            Path = path;
            _username = username;
            _password = password;
            // authenticationType is ignored here. Properties holds only defaultNamingContext
            // whatever the path, while a real entry exposes the attributes of the object at its
            // path.
            var domain = StandInDirectory.Load().Domain;
            Properties = new PropertyCollection(new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
            {
                ["defaultNamingContext"] = string.Join(",", (string.IsNullOrEmpty(domain) ? "local" : domain).Split('.').Select(p => "DC=" + p))
            });
        }

        public string Path { get; }
        public PropertyCollection Properties { get; }

        public object NativeObject
        {
            get
            {
                // With no user name nothing is bound or checked here, whereas the real
                // NativeObject binds with the process's own credentials.
                if (_username == null) return this;
                var user = StandInDirectory.Load().FindUser(_username.Split('\\').Last());
                if (user == null || user.Enabled == false || user.Password != _password)
                {
                    throw new System.Runtime.InteropServices.COMException("The user name or password is incorrect.", unchecked((int)0x8007052E));
                }
                return this;
            }
        }

        public void Close() { }
        public void Dispose() { }
    }

    public class SearchResult
    {
        public SearchResult(string path) => Path = path;
        public string Path { get; }
    }

    /// <summary>Understands only the "(SAMAccountName=value)" filter the NTLM helper sends.</summary>
    public class DirectorySearcher : IDisposable
    {
        public DirectorySearcher(DirectoryEntry searchRoot) => SearchRoot = searchRoot;
        public DirectoryEntry SearchRoot { get; }
        public string Filter { get; set; } = string.Empty;
        /// <summary>
        /// FindOne never reads PageSize or PropertiesToLoad, unlike the real searcher, which
        /// applies them to the query.
        /// </summary>
        public int PageSize { get; set; }
        public List<string> PropertiesToLoad { get; } = new();

        public SearchResult? FindOne()
        {
            var m = System.Text.RegularExpressions.Regex.Match(Filter, @"^\(SAMAccountName=(.*)\)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (!m.Success) return null;
            var name = System.Text.RegularExpressions.Regex.Replace(m.Groups[1].Value, @"\\([0-9a-fA-F]{2})", h => ((char)Convert.ToInt32(h.Groups[1].Value, 16)).ToString());
            var user = StandInDirectory.Load().FindUser(name);
            return user == null ? null : new SearchResult(SearchRoot.Path + "/CN=" + user.SamAccountName);
        }

        public void Dispose() { }
    }
}

namespace System.DirectoryServices.ActiveDirectory
{
    public class ActiveDirectoryObjectNotFoundException : Exception
    {
        public ActiveDirectoryObjectNotFoundException(string message) : base(message) { }
    }

    public class Domain
    {
        private Domain(string name) => Name = name;
        public string Name { get; }

        /// <summary>No domain configured in the stand-in: not a domain member.</summary>
        public static Domain GetComputerDomain()
        {
            var name = StandInDirectory.Load().Domain;
            if (string.IsNullOrEmpty(name)) throw new ActiveDirectoryObjectNotFoundException("The computer is not joined to a domain.");
            return new Domain(name);
        }
    }
}
