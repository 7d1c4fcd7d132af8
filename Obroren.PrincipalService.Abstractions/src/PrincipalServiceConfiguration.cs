/*
 * Holds the principal service settings. Constructor defaults fill every value, then
 * BindConfiguration or ReadFromConfiguration overlay a configuration section and reject missing
 * required values. Clone and OverrideValuesWith copy the same scalar settings between instances,
 * while the two options objects move by reference, so a change through one instance's options is
 * seen by the other. The options are created lazily on first read, so callers always get a
 * non-null object.
 */
namespace Obroren.PrincipalService.Abstractions;

using Microsoft.Extensions.Configuration;

[Serializable]
public class PrincipalServiceConfiguration : ICloneable
{
    private AuthenticationAuthority _authenticationAuthority;
    /// <summary>
    /// Stay null until the property getters below create a default instance on first read.
    /// </summary>
    private NtlmPrincipalServiceOptions? _ntlmPrincipalServiceOptions;
    private BuiltInPrincipalServiceOptions? _builtInPrincipalServiceOptions;

    public PrincipalServiceConfiguration()
    {
        // Six default language codes; init-only, and neither Clone nor OverrideValuesWith copies
        // it.
        Languages = new()
        {
            "en", "de","fr","es","ru","tr"
        };
        // A fresh random GUID per instance, so an unbound instance gets a different key on each
        // construction; Clone and binding replace it.
        SecretKey = Guid.NewGuid().ToString();
        Issuer = "Obroren Server";
        Realm = "obroren";
        NonceSalt = "NONCE_SALT_PLACEHOLDER";
        NonceValidDuration = 180;
        AllowInsecureProtocol = true;
        TokenExpirationInMinutes = 180;
        RenewTokenInEveryMinutes = 30;
        CookieName = "Obroren.Authentication";
        AdminAccountName = "administrator";
        AdminRoleName = "administrators";
        AuthenticationType = AuthenticationType.Digest;
        // Left empty here, so ReadFromConfiguration throws unless the bound section supplies a
        // value.
        TicketCacheLocation = string.Empty;
    }

    public const string ConfigurationSectionName = "PrincipalServiceConfiguration";

    public List<string> Languages { get; init; }
    public AuthenticationType AuthenticationType { get; set; }
    public AuthenticationAuthority AuthenticationAuthority
    {
        get => _authenticationAuthority;
        set => _authenticationAuthority = value;
    }
    
    public NtlmPrincipalServiceOptions NtlmPrincipalServiceOptions
    {
        // Assigning null does not make reads return null: the next read creates and keeps a new
        // default instance.
        get => _ntlmPrincipalServiceOptions ??= new();
        set => _ntlmPrincipalServiceOptions = value;
    }

    public BuiltInPrincipalServiceOptions BuiltInPrincipalServiceOptions
    {
        get => _builtInPrincipalServiceOptions ??= new();
        set => _builtInPrincipalServiceOptions = value;
    }

    public string SecretKey { get; set; }
    public string Issuer { get; set; }
    public int TokenExpirationInMinutes { get; set; }
    public int RenewTokenInEveryMinutes { get; set; }
    public string CookieName { get; set; }
    public string AdminAccountName { get; set; }
    public string AdminRoleName { get; set; }
    public string Realm { get; set; }
    public string NonceSalt { get; set; }
    public int NonceValidDuration { get; set; }
    public bool AllowInsecureProtocol { get; set; }
    public string TicketCacheLocation { get; set; }

    /// <summary>
    /// Both options objects are shared with the source, not copied. Languages come from the
    /// constructor defaults and AuthenticationAuthority is copied from the source.
    /// </summary>
    public object Clone()
    {
        // The constructor runs first (new GUID, default languages), then the initializer
        // overwrites. Reading the source's options getters creates them on the source if unset, so
        // both instances then share that new object.
        return new PrincipalServiceConfiguration()
        {
            SecretKey = SecretKey,
            Issuer = Issuer,
            Realm = Realm,
            NonceSalt = NonceSalt,
            NonceValidDuration = NonceValidDuration,
            AllowInsecureProtocol = AllowInsecureProtocol,
            TokenExpirationInMinutes = TokenExpirationInMinutes,
            RenewTokenInEveryMinutes = RenewTokenInEveryMinutes,
            CookieName = CookieName,
            AdminAccountName = AdminAccountName,
            AdminRoleName = AdminRoleName,
            AuthenticationType = AuthenticationType,
            AuthenticationAuthority = AuthenticationAuthority,
            TicketCacheLocation = TicketCacheLocation,
            NtlmPrincipalServiceOptions = NtlmPrincipalServiceOptions,
            BuiltInPrincipalServiceOptions = BuiltInPrincipalServiceOptions
        };
    }

    /// <summary>
    /// Copies the same set as Clone. This instance keeps its own Languages, and the options
    /// objects become shared with other.
    /// </summary>
    public void OverrideValuesWith(PrincipalServiceConfiguration other)
    {
        // As in Clone, reading other's options getters creates them on other when unset, and both
        // instances then hold the same objects.
        SecretKey = other.SecretKey;
        AuthenticationAuthority = other.AuthenticationAuthority;
        Issuer = other.Issuer;
        Realm = other.Realm;
        NonceSalt = other.NonceSalt;
        NonceValidDuration = other.NonceValidDuration;
        AllowInsecureProtocol = other.AllowInsecureProtocol;
        TokenExpirationInMinutes = other.TokenExpirationInMinutes;
        RenewTokenInEveryMinutes = other.RenewTokenInEveryMinutes;
        CookieName = other.CookieName;
        AdminAccountName = other.AdminAccountName;
        AdminRoleName = other.AdminRoleName;
        AuthenticationType = other.AuthenticationType;
        TicketCacheLocation = other.TicketCacheLocation;
        NtlmPrincipalServiceOptions = other.NtlmPrincipalServiceOptions;
        BuiltInPrincipalServiceOptions = other.BuiltInPrincipalServiceOptions;
    }

    public void BindConfiguration(IConfigurationSection configSection)
    {
        // Binds and validates this instance in place; validation failures throw after the bound
        // values are already set.
        ReadFromConfiguration(this, configSection);
    }

    public static void ReadFromConfiguration(PrincipalServiceConfiguration bindingInstance, IConfigurationSection configSection)
    {
        try
        {
            // Bind only assigns keys present in the section, so absent keys keep the constructor
            // defaults, for example SecretKey keeps its random GUID.
            ConfigurationBinder.Bind(configSection, bindingInstance);
        }
        catch (Exception ex)
        {
            // The binder's exception is kept as InnerException, and its message is repeated in the
            // new message.
            throw new Exception("Cannot bind 'Obroren.PrincipalServiceConfiguration' configuration section. Error: " + ex.Message, ex);
        }

        // With the constructor's GUID default, this fails only when the section sets the key to an
        // empty value; Issuer below behaves the same way with its default.
        if (string.IsNullOrEmpty(bindingInstance.SecretKey))
            throw new Exception("Invalid settings. 'Obroren.BuiltInPrincipalServiceOptions.SecretKey' cannot be empty in Application Settings");

        if (string.IsNullOrEmpty(bindingInstance.Issuer))
            throw new Exception("Invalid settings. 'Obroren.BuiltInPrincipalServiceOptions.Issuer' cannot be empty in Application Settings");

        // Zero is rejected, while other values under 5 are raised to 5 below: 3 becomes 5, -10
        // becomes 5, and 180 stays 180.
        if (bindingInstance.TokenExpirationInMinutes == 0)
            throw new Exception("Invalid settings. 'Obroren.BuiltInPrincipalServiceOptions.TokenExpirationInMinutes' cannot be zero or empty in Application Settings");

        if (bindingInstance.TokenExpirationInMinutes < 5)
            bindingInstance.TokenExpirationInMinutes = 5;

        if (string.IsNullOrEmpty(bindingInstance.CookieName))
            throw new Exception("Invalid settings. 'Obroren.BuiltInPrincipalServiceOptions.CookieName' cannot be empty in Application Settings");

        // The constructor leaves TicketCacheLocation empty, so a section without it always fails
        // here.
        if (string.IsNullOrEmpty(bindingInstance.TicketCacheLocation))
            throw new Exception("Invalid settings. 'Obroren.BuiltInPrincipalServiceOptions.CacheLocation' cannot be empty in Application Settings");
    }
}
