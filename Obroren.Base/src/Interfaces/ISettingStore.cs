using System.Collections.Generic;
using Obroren.Abstractions;

namespace Obroren.Base.Interfaces;

/// <summary>
/// Store and retreive application settings
/// The files stored at /config/<SettingName>
/// where Setting name is the type of the Setting.
/// e.g RoleSettings for role related settings, UserSettings for user related dettings..
/// to seperate setting loading
/// </summary>
public interface ISettingStore
{
    /// <summary>
    /// Settings are stored and read as serialized text keyed by setting name; this interface does
    /// not fix the format.
    /// </summary>
    ILicenseInfo LicenseInfo { get; }

    IStartupSettings StartupSettings { get; }

    string DefaultLanguage { get; }

    List<string> Languages { get; }

    IMimeTypes MimeTypes { get; }

    /// <summary>
    /// Read the serialized setting object from the store
    /// </summary>
    string ReadSetting(string settingName);

    /// <summary>
    /// Save the serialized setting in the settings store
    /// </summary>
    void SaveSetting(string settingName, string value);

    /// <summary>
    /// Use this to check for a setting before ReadSetting, since ReadSetting's result for an
    /// unknown name is left to the store.
    /// </summary>
    bool SettingExists(string settingName);

    /// <summary>
    /// A schema is kept apart from the value under the same setting name.
    /// </summary>
    bool SettingSchemaExists(string settingName);

    string ReadSettingSchema(string settingName);

    void SaveSettingSchema(string settingName, string value);

    Dictionary<string, object> ReadSettingsAsJson(string settingName);
}
