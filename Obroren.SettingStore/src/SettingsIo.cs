/*
 * Performs all file access for settings, schemas and templates under the configured config folder,
 * building each path from a setting name and a fixed suffix. Reads return a caller-supplied
 * default when a setting or schema file is missing or holds only whitespace, while a missing
 * template returns null so the caller can try another language. Writes replace the whole file. The
 * listing methods scan one folder and strip the extension from the matching file names.
 */
using Obroren.Base;
using Obroren.Common;
using Obroren.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Obroren.SettingStore
{
    /// <summary>
    /// Maps setting names to files in the config folder: "&lt;name&gt;.json" holds values and
    /// "&lt;name&gt;.json.docuschema" holds schemas. Templates live at
    /// templates/&lt;language&gt;/&lt;name&gt;.mustache. Any I/O failure is rethrown as
    /// ObrorenException with status 500 and the original message.
    /// </summary>
    internal class SettingsIo
    {
        private readonly IStartupSettings _startupSettings;


        public SettingsIo(IStartupSettings startupSettings)
        {
            _startupSettings = startupSettings;
        }


        private FileInfo GetSettingFile(SettingName settingName)
        {
            // Example: ConfigLocation /srv/cfg and name mimes give /srv/cfg/mimes.json.
            string filePath = _startupSettings.ConfigLocation + Path.DirectorySeparatorChar + (string)settingName + ".json";
            return new FileInfo(filePath);
        }
        private FileInfo GetSettingSchemaFile(SettingName settingName)
        {
            // Same folder as the value file, with .json.docuschema appended, e.g.
            // mimes.json.docuschema.
            string filePath = _startupSettings.ConfigLocation + Path.DirectorySeparatorChar + (string)settingName + ".json.docuschema";
            return new FileInfo(filePath);
        }
        public async Task<string> ReadSettingAsync(SettingName settingName, string defaultValue)
        {
            try
            {
                FileInfo settingFile = GetSettingFile(settingName);
                // A missing file is not an error: the default is returned, and callers pass either
                // string.Empty or a JSON fallback.
                if (!settingFile.Exists)
                {
                    return defaultValue;
                }

                var content = await File.ReadAllTextAsync(settingFile.FullName);
                // Whitespace-only content counts as absent and also yields the default.
                return string.IsNullOrWhiteSpace(content) ? defaultValue : content;
            }
            catch (Exception x)
            {
                throw new ObrorenException(HttpStatusCode.InternalServerError, "cannot read the setting :" + settingName + " \n" + x.Message);
            }

        }
        public async Task<string> ReadSchemaAsync(SettingName settingName, string defaultValue)
        {
            try
            {
                FileInfo settingSchemaFile = GetSettingSchemaFile(settingName);
                if (!settingSchemaFile.Exists)
                {
                    return defaultValue;
                }

                var content = await File.ReadAllTextAsync(settingSchemaFile.FullName);
                // As with values, a blank schema file yields the default.
                return string.IsNullOrWhiteSpace(content) ? defaultValue : content;
            }
            catch (Exception x)
            {
                throw new ObrorenException(HttpStatusCode.InternalServerError, "cannot read the setting schema:" + settingName + " \n" + x.Message);
            }
        }
        public async Task SaveSettingAsync(SettingName settingName, string content)
        {
            try
            {
                FileInfo settingFile = GetSettingFile(settingName);
                // WriteAllTextAsync creates or fully overwrites the file; the config folder must
                // already exist, which startup folder creation provides.
                await File.WriteAllTextAsync(settingFile.FullName, content);
            }
            catch (Exception x)
            {
                throw new ObrorenException(HttpStatusCode.InternalServerError, "cannot write the setting :" + settingName + " \n" + x.Message);
            }
        }
        public async Task SaveSchemaAsync(SettingName settingName, string content)
        {
            try
            {
                FileInfo settingSchemaFile = GetSettingSchemaFile(settingName);
                // Schemas are written independently of the value file; saving one never touches
                // the other.
                await File.WriteAllTextAsync(settingSchemaFile.FullName, content);
            }
            catch (Exception x)
            {
                throw new ObrorenException(HttpStatusCode.InternalServerError, "cannot write the setting schema:" + settingName + " \n" + x.Message);
            }
        }

        public bool Exists(SettingName settingName)
        {
            try
            {
                FileInfo settingFile = GetSettingFile(settingName);
                // Only the value file is checked; a schema file alone does not make a setting
                // exist.
                return settingFile.Exists;
            }
            catch (Exception x)
            {
                throw new ObrorenException(HttpStatusCode.InternalServerError, "cannot check the setting state :" + settingName + " \n" + x.Message);
            }
        }
        public bool SchemaExists(SettingName settingName)
        {
            try
            {
                FileInfo settingSchemaFile = GetSettingSchemaFile(settingName);
                return settingSchemaFile.Exists;
            }
            catch (Exception x)
            {
                throw new ObrorenException(HttpStatusCode.InternalServerError, "cannot check the setting schema state :" + settingName + " \n" + x.Message);
            }
        }
        public IEnumerable<string> GetSettings()
        {
            try
            {
                // GetFiles runs inside the try, but the Select and Where steps are deferred and
                // run only when the caller enumerates the result.
                return Directory.GetFiles(_startupSettings.ConfigLocation)
                        .Select(filePath => new FileInfo(filePath))
                        .Where(fileInfo => fileInfo.Extension.Equals(".json", StringComparison.OrdinalIgnoreCase))
                        .Select(fileInfo => fileInfo.Name)
                        .Select(name => name.Substring(0, name.Length - 5));
            }
            catch (Exception x)
            {
                throw new ObrorenException(HttpStatusCode.InternalServerError, "cannot enumarate settings.  \n" + x.Message);
            }

        }

        public IEnumerable<string> GetTemplateNames(string defaultLanguage)
        {
            try
            {
                // Lists templates/<defaultLanguage> under the config folder; a missing folder
                // makes GetFiles throw, which is rewrapped as status 500.
                string fullFolderPath = Path.Combine(_startupSettings.ConfigLocation, "templates", defaultLanguage);
                return Directory.GetFiles(fullFolderPath)
                                    .Select(filePath => new FileInfo(filePath))
                                    .Where(fileInfo => fileInfo.Extension.Equals(".mustache", StringComparison.OrdinalIgnoreCase))
                                    .Select(fileInfo => fileInfo.Name)
                                    .Select(name => name.Substring(0, name.Length - 9));
            }
            catch (Exception x)
            {
                throw new ObrorenException(HttpStatusCode.InternalServerError, "cannot enumarate templates.  \n" + x.Message);
            }

        }
        public async Task<string> GetTemplateAsync(string language, SettingName templateName)
        {
            try
            {
                string fullFolderPath = Path.Combine(_startupSettings.ConfigLocation, "templates", language);
                // Example: language de and name welcome resolve to
                // <config>/templates/de/welcome.mustache.
                string templateFile = Path.Combine(fullFolderPath, templateName + ".mustache");
                // A missing language folder also ends here, since File.Exists is simply false, so
                // null means no template in either case.
                if (!File.Exists(templateFile))
                {
                    // Returning null rather than a default lets RenderFromTemplate tell a missing
                    // template from an empty one and fall back.
                    return null;
                }
                var templateContent = await File.ReadAllTextAsync(templateFile);
                return templateContent;
            }
            catch (Exception x)
            {
                throw new ObrorenException(HttpStatusCode.InternalServerError, $"cannot read template. templateName: {templateName} \n" + x.Message);
            }

        }
    }
}
