/*
 * Serves application settings stored as JSON files through SettingsIo, adding admin checks,
 * parsing into dictionaries, change notifications and cached lookups for languages, license and
 * server info. A save serializes a dictionary, writes it, then calls every action registered under
 * that setting name. Languages, license and server info are each read once and cached for the life
 * of the instance, using blocking waits on the async reads. Template rendering falls back from the
 * requested language to the default language, and then to a plain key:value listing.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Types;
using LicenseInfo;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
namespace Obroren.SettingStore;
public class SettingStore : ISettingStore
{
    private readonly ILogger<ISettingStore> _logger;

    private readonly ISecurity _securityService;
    private readonly IStartupSettings _startupSettings;
    private readonly SettingsIo _settingsIo;

    /// <summary>
    /// Each entry pairs a setting name with a callback; SaveSettingAsync calls every entry whose
    /// name matches the saved setting.
    /// </summary>
    private readonly List<(string, Action<Dictionary<string, object>> settingsChangedAction)> _registeredChangeActionList;

    private List<string> _languagesCacheX;
    private License _licenseCache;
    private ServerInfo _serverInfo;

    public SettingStore(IStartupSettings startupSettings, ISecurity securityService, ILogger<ISettingStore> logger)
    {
        _settingsIo = new SettingsIo(startupSettings);
        _logger = logger;
        _securityService = securityService;
        _startupSettings = startupSettings;
        _registeredChangeActionList = new List<(string, Action<Dictionary<string, object>>)>();
    }

    (bool, string) ISettingStore.AllowUploads()
    {
        License license = GetLicense();

        // Only these four license statuses allow uploads; any other status yields false plus the
        // message.
        bool result = license.LicenseStatus == LicenseStatus.LICENSED
            || license.LicenseStatus == LicenseStatus.LIMITED_LICENSED
            || license.LicenseStatus == LicenseStatus.UNLIMITED_LICENSED
            || license.LicenseStatus == LicenseStatus.UNLIMITED_LICENSED_UNLIMITED_SPACE;


        return (result, result ? string.Empty : "Document uploads are not allowed in RECTRICTED Mode.");
    }
    ServerInfo ISettingStore.ServerInfo => GetServerInfo();

    IStartupSettings ISettingStore.StartupSettings => _startupSettings;
    string ISettingStore.DefaultLanguage
    {
        get
        {
            List<string> languages = GetLanguages();
            // Example: a langs file holding ["de","en"] makes "de" the default; an empty list
            // gives "en".
            if (languages.Count <= 0)
            {
                return "en";
            }
            return languages[0];
        }
    }
    public ContainerPath[] SearchExclusionList => Constants.SpecialFolderNames.SearchExclusionList;

    List<string> ISettingStore.Languages => GetLanguages();

    public IEnumerable<string> GetSettings(IUserInfo currentUser)
    {
        // Listing settings requires the administrative role; other users get
        // UnauthorizedAccessException.
        if (!_securityService.HasAdministrativeRole(currentUser))
        {
            throw new UnauthorizedAccessException();
        }

        return _settingsIo.GetSettings();
    }

    License ISettingStore.License => GetLicense();

    bool ISettingStore.SettingExists(SettingName settingName)
    {
        return _settingsIo.Exists(settingName);
    }

    Task<string> ISettingStore.ReadSettingAsync(SettingName settingName)
    {
        return _settingsIo.ReadSettingAsync(settingName, string.Empty);
    }

    async Task<Dictionary<string, object>> ISettingStore.ReadSettingsDictionaryAsync(SettingName settingName)
    {
        // ReadSettingAsync returns string.Empty for a missing or blank file.
        string data = await _settingsIo.ReadSettingAsync(settingName, string.Empty);
        if (data == null)
        {
            return null;
        }

        // Parse failures surface as ObrorenException with status 424 (FailedDependency) and the
        // parser's message.
        try
        {
            return JsonConvert.DeserializeObject<Dictionary<string, object>>(data);
        }
        catch (Exception x)
        {
            throw new ObrorenException(HttpStatusCode.FailedDependency, "cannot parse the setting :" + settingName + " \n" + x.Message);
        }

    }

    async Task ISettingStore.SaveSettingAsync(SettingName settingName, string keyValueJson)
    {
        // This parse is outside any try, so malformed JSON throws the deserializer's own
        // exception; JSON that parses to null saves nothing.
        Dictionary<string, object> result = JsonConvert.DeserializeObject<Dictionary<string, object>>(keyValueJson);

        if (result != null)
        {
            await SaveSettingAsync(settingName, result);
        }
    }

    async Task ISettingStore.SaveSettingAsync(SettingName settingName, Dictionary<string, object> keyValues)
    {
        await SaveSettingAsync(settingName, keyValues);
    }

    bool ISettingStore.SettingSchemaExists(SettingName settingName)
    {
        return _settingsIo.SchemaExists(settingName);
    }

    Task<string> ISettingStore.ReadSettingSchemaAsync(SettingName settingName)
    {
        return _settingsIo.ReadSchemaAsync(settingName, string.Empty);
    }

    Task ISettingStore.SaveSettingSchemaAsync(SettingName settingName, string value)
    {
        return _settingsIo.SaveSchemaAsync(settingName, value);
    }

    public IMimeTypes MimeTypes
    {
        get
        {
            // Reads "mimes" synchronously on every access and builds a new MimeTypes from it,
            // passing an empty string when the file is missing.
            string configuredMimeTypes = _settingsIo.ReadSettingAsync((SettingName)"mimes", string.Empty).GetAwaiter().GetResult();
            return Obroren.Abstractions.MimeTypes.LoadMimeTypes(_logger, configuredMimeTypes);
        }
    }
    async Task<string> ISettingStore.RenderFromTemplate(string language, SettingName templateName, Dictionary<string, string> model)
    {
        string templateContent = await _settingsIo.GetTemplateAsync(language, templateName);
        // Fallback to the default language happens only when the requested language differs from
        // it and has no template.
        if (language != ((ISettingStore)this).DefaultLanguage && templateContent == null)
        {
            templateContent = await _settingsIo.GetTemplateAsync(((ISettingStore)this).DefaultLanguage, templateName);
        }
        if (templateContent == null)
        {
            // Example: with no template anywhere, model {name: A, id: 7} renders as "name:A" and
            // "id:7" joined by a newline, in the dictionary's enumeration order.
            return string.Join("\n", from kv in model select kv.Key + ":" + kv.Value);
        }

        return Templating.RenderText(templateContent, model);
    }

    private async Task SaveSettingAsync(SettingName settingName, Dictionary<string, object> keyValues)
    {
        try
        {
            // The file is written before the callbacks run, so callbacks see a saved value; any
            // failure, from the write or from a callback, is rewrapped as status 424.
            string data = JsonConvert.SerializeObject(keyValues);
            await _settingsIo.SaveSettingAsync(settingName, data);

            foreach (var action in _registeredChangeActionList.Where(action => action.Item1 == settingName))
            {
                action.settingsChangedAction(keyValues);
            }

            return;
        }
        catch (Exception x)
        {
            throw new ObrorenException(HttpStatusCode.FailedDependency, "cannot serialize the setting :" + settingName + " \n" + x.Message);
        }
    }

    private List<string> GetLanguages()
    {
        if (_languagesCacheX == null)
        {
            string defaultLanguages = "[\"en\", \"de\", \"fr\", \"es\", \"ru\", \"tr\" ]";
            // When no langs file exists or it is blank, the default JSON list is parsed instead.
            List<string> languages = JsonConvert.DeserializeObject<List<string>>(_settingsIo.ReadSettingAsync((SettingName)"langs", defaultLanguages).GetAwaiter().GetResult());

            // Once filled, the cache stays for this instance's lifetime; a later save of langs
            // does not refresh it.
            _languagesCacheX = languages == null ? new List<string> { "en", "de", "fr", "es", "ru", "tr" } : languages;
        }

        return _languagesCacheX;
    }

    private License GetLicense()
    {
        if (_licenseCache == null)
        {
            string licenseString = _settingsIo.ReadSettingAsync((SettingName)"license", string.Empty).GetAwaiter().GetResult();
            _licenseCache = License.Deserialize(licenseString);
        }
        return _licenseCache;
    }
    private ServerInfo GetServerInfo()
    {
        if (_serverInfo == null)
        {
            string serverInfoString = _settingsIo.ReadSettingAsync((SettingName)"ServerSettings", string.Empty).GetAwaiter().GetResult();
            // A missing or blank ServerSettings file reads as the empty default and gives a fresh
            // ServerInfo; JSON that parses to null does the same.
            if (serverInfoString.Length == 0)
            {
                _serverInfo = new ServerInfo();
            }
            else
            {
                ServerInfo serverInfo = JsonConvert.DeserializeObject<ServerInfo>(serverInfoString);
                _serverInfo = serverInfo == null ? new ServerInfo() : serverInfo;
            }
        }
        return _serverInfo;
    }

    public void RegisterChangeAction(SettingName settingName, Action<Dictionary<string, object>> settingsChangedAction)
    {
        // Duplicates are kept, so registering the same action twice calls it twice per save.
        _registeredChangeActionList.Add(new(settingName, settingsChangedAction));
    }

}
