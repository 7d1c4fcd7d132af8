/*
 * Models access privileges as a lazily built tree of shared, named instances, and records one user
 * action on a resource. Privileges exposes each privilege through a static property that creates
 * it on first use and caches it in a private field. Composite privileges list their children, so
 * reading All builds the whole tree. Privilege converts to and from its text value, and unknown
 * text maps to Undefined. The JSON converter uses those conversions, so a privilege is written as
 * a bare string. OperationSummary is an immutable value whose fields can be read only through
 * IOperationSummary.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Obroren.Abstractions;
using Obroren.Functional;
using Obroren.Types;

namespace Obroren.Base;

/// <summary>
/// The members are implemented explicitly, so they can be read only through an IOperationSummary
/// reference and not on the struct variable itself.
/// </summary>
public struct OperationSummary:IOperationSummary
{
    private readonly ResourcePath resourcePath;
    private readonly DateTime actionDate;
    private readonly string actionBy;
    private readonly UserAction userAction;
    private readonly IOption<object> details;

    public OperationSummary(ResourcePath resourcePath, DateTime actionDate, string actionBy, UserAction userAction, IOption<object> details)
    {
        this.resourcePath = resourcePath;
        this.actionDate = actionDate;
        this.actionBy = actionBy;
        this.userAction = userAction;
        this.details = details;
    }

    public OperationSummary(ResourcePath resourcePath, DateTime actionDate, string actionBy, UserAction userAction)
    {
        this.resourcePath = resourcePath;
        this.actionDate = actionDate;
        this.actionBy = actionBy;
        this.userAction = userAction;
        // Without details, the summary holds an empty option rather than null, so readers can test
        // Details the same way in every case.
        this.details = new None<object>();
    }

    DateTime IOperationSummary.ActionDate => this.actionDate;

    string IOperationSummary.ActionBy => this.actionBy;

    ResourcePath IOperationSummary.ResourcePath => this.resourcePath;

    UserAction IOperationSummary.UserAction => this.userAction;

    IOption<object> IOperationSummary.Details => this.details;
}

[Serializable]
[JsonConverter(typeof(Dotnet_PrivilegeJsonConverter))]
public class Privilege : IPrivilege
{
    /// <summary>
    /// This lowercase text key is what ToString, the string conversion and the JSON converter all
    /// emit.
    /// </summary>
    public string Value { get; }

    [JsonIgnore]
    public Func<string>? Description { get; }

    [JsonIgnore]
    public IEnumerable<IPrivilege> Aggregate { get; }

    public bool IsAbstract { get; }

    /// <summary>
    /// The constructor is internal, so code outside the assembly gets instances only from the
    /// Privileges properties.
    /// </summary>
    internal Privilege(string value, Func<string>? descfunc, IEnumerable<Privilege> aggregate, bool isAbstract)
    {
        Value = value;
        Aggregate = aggregate;
        Description = descfunc;
        IsAbstract = isAbstract;
    }

    public bool Equals(IPrivilege? other) => Value.Equals(other.Value);

    public static implicit operator string(Privilege privilege) => privilege.Value;
    /// <summary>
    /// Matching ignores case: "Read-ACL" lowers to "read-acl" and yields the cached
    /// Privileges.ReadACL. Any text that matches no case, including an empty string and
    /// "undefined", yields Undefined.
    /// </summary>
    public static implicit operator Privilege(string value) =>
        value.ToLowerInvariant() switch
        {
            "all" => Privileges.All,
            "list" => Privileges.List,
            "preview" => Privileges.Preview,
            "read" => Privileges.Read,
            "read-content" => Privileges.ReadContent,
            "read-acl" => Privileges.ReadACL,
            "read-properties" => Privileges.ReadProperties,
            "write" => Privileges.Write,
            "add" => Privileges.Add,
            "write-acl" => Privileges.WriteACL,
            "write-properties" => Privileges.WriteProperties,
            "write-content" => Privileges.WriteContent,
            "unlock" => Privileges.UnLock,
            "read-current-user-privilege-set" => Privileges.ReadCurrentUserPrivilegeSet,
            _ => Privileges.Undefined,
        };

    public override string ToString() => Value;
}

/// <summary>
/// Each property applies ??= to its backing field, so the first access builds the privilege and
/// every later access returns that same instance.
/// </summary>
public static class Privileges
{
    // abstract entity
    private static Privilege? UndefinedPrivilege;

    // non abstract entity
    private static Privilege? listPrivilege;
    private static Privilege? previewPrivilege;
    private static Privilege? readContentPrivilege;
    private static Privilege? readAclPrivilege;
    private static Privilege? readPropertiesPrivilege;
    private static Privilege? readCurrentUserPrivilegeSet;


    private static Privilege? readPrivilege;
    private static Privilege? writeACLPrivilege;
    private static Privilege? writePropertiesPrivilege;
    private static Privilege? writeContentPrivilege;

    private static Privilege? addPrivilege;
    private static Privilege? writePrivilege;
    private static Privilege? unlockPrivilege;

    private static Privilege? allPrivilege;

    /// <summary>
    /// Undefined is marked abstract, has no children and is the fallback for any name that is not
    /// recognized.
    /// </summary>
    public static Privilege Undefined => UndefinedPrivilege ??= new Privilege("undefined", () => Properties.Resources.PrivilegeNameUndefined, new List<Privilege>(), true);

    //non abstract privileges
    public static Privilege List => listPrivilege ??= new Privilege("list",() => Properties.Resources.PrivilegeNameListContent, new List<Privilege>(),false);
    public static Privilege Preview => previewPrivilege ??= new Privilege("preview",() => Properties.Resources.PrivilegeNamePreview, new List<Privilege>(), false);
    public static Privilege ReadContent => readContentPrivilege ??= new Privilege("read-content",() => Properties.Resources.PrivilegeNameReadContent, new List<Privilege>(), false);
    public static Privilege ReadACL => readAclPrivilege ??= new Privilege("read-acl",() => Properties.Resources.PrivilegeNameReadACL, new List<Privilege>(), false);
    public static Privilege ReadProperties => readPropertiesPrivilege ??= new Privilege("read-properties",() => Properties.Resources.PrivilegeNameReadProperties, new List<Privilege>(), false);
    public static Privilege ReadCurrentUserPrivilegeSet => readCurrentUserPrivilegeSet ??= new Privilege("read-current-user-privilege-set",() => Properties.Resources.PrivilegeNameReadCurrentUserPrivilegeSet, new List<Privilege>(), false);
    public static Privilege WriteACL => writeACLPrivilege ??= new Privilege("write-acl", () => Properties.Resources.PrivilegeNameWriteACL, new List<Privilege>(), false);
    public static Privilege WriteProperties => writePropertiesPrivilege ??= new Privilege("write-properties", () => Properties.Resources.PrivilegeNameWriteProperties, new List<Privilege>(), false);
    public static Privilege WriteContent => writeContentPrivilege ??= new Privilege("write-content", () => Properties.Resources.PrivilegeNameWriteContent, new List<Privilege>(), false);
    public static Privilege Add => addPrivilege ??= new Privilege("add", () => Properties.Resources.PrivilegeNameAdd, new List<Privilege>(), false);
    public static Privilege UnLock => unlockPrivilege ??= new Privilege("unlock", () => Properties.Resources.PrivilegeNameUnLock, new List<Privilege>(), false);

    /// <summary>
    /// The list initializer reads the child properties, so those children are created and cached
    /// before Read itself.
    /// </summary>
    public static Privilege Read => readPrivilege ??= new Privilege("read", () => Properties.Resources.PrivilegeNameRead, new List<Privilege>() { ReadContent, Preview, ReadACL, ReadCurrentUserPrivilegeSet }, false);
    public static Privilege Write => writePrivilege ??= new Privilege("write", () => Properties.Resources.PrivilegeNameWrite, new List<Privilege>() { Add, WriteACL, WriteProperties, WriteContent }, false);

    /// <summary>
    /// All is the top of the tree: it covers List, Read, Write and UnLock, and through Read and
    /// Write their eight children.
    /// </summary>
    public static Privilege All => allPrivilege ??= new Privilege("all",() => Properties.Resources.PrivilegeNameAll, new List<Privilege>() { List, Read, Write, UnLock },false);
}

/// <summary>
/// Writes a privilege as its value string and reads one back through the implicit string
/// conversion.
/// </summary>
public class Dotnet_PrivilegeJsonConverter : JsonConverter<Privilege>
{
    /// <summary>
    /// A JSON null becomes an empty string, which the conversion turns into Undefined, as it does
    /// any other unknown name.
    /// </summary>
    public override Privilege? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => reader.GetString() ?? string.Empty;

    public override void Write(Utf8JsonWriter writer, Privilege value, JsonSerializerOptions options) => writer.WriteStringValue(value.ToString());
}
