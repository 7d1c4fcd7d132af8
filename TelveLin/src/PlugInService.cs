/*
 * Base for the plug-in containers. The constructor stores the shared services, discovers plug-ins
 * of type T through MefHelper, and records each plug-in's settings under the key given by its
 * ToString(). Defaults from the plug-in's config/config.json are saved only when no setting exists
 * yet. A schema from config/schema.json replaces the stored one on every start. Derived classes
 * use PlugIns and the protected services after this constructor returns.
 */
using Obroren.Base.Interfaces;
using Obroren.Storage.Abstractions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TelveLin
{
    public class PlugInService<T>
    {
        protected readonly string _plugsinLocation;
        protected readonly ILogger _logger;
        protected readonly ISettingStore _settingStore;
        protected readonly IStorageService _storageService;

        /// <summary>
        /// Filled once in the constructor. Derived classes iterate it, and the protected setter
        /// lets them replace it.
        /// </summary>
        protected List<T> PlugIns { get; set; }
        public PlugInService(ISettingStore settingStore, ILogger logger, IStorageService storageService, string plugsinLocation)
        {
            try
            {
                logger.LogInformation("Conversion Service Init...");
                this._settingStore = settingStore;
                this._logger = logger;

                this._plugsinLocation = plugsinLocation;
                this._storageService = storageService;
                this.PlugIns = (MefHelper.GetPlugIns<T>(plugsinLocation, typeof(T))).ToList();
                // An exception inside this loop ends it, so later plug-ins get no defaults or
                // schema saved. PlugIns still holds every plug-in that was discovered.
                this.PlugIns.ForEach(plugIn =>
                {
                    var plugInAssembly = System.Reflection.Assembly.GetAssembly(plugIn.GetType());
                    var key = plugIn.ToString();
                    // The plug-in's folder is the directory of its loaded assembly, and the config
                    // subfolder is looked up there.
                    var plugInLocation = Path.GetDirectoryName(plugInAssembly.Location);
                    logger.LogInformation("Loading Plugin:" + key);
                    logger.LogInformation("Assembly Location :" + plugInLocation);
                    if (!_settingStore.SettingExists(key))
                    {
                        var defaultSetting = MefHelper.LoadPlugInDefaultSettings(plugInLocation);
                        if (!string.IsNullOrEmpty(defaultSetting))
                        {
                            settingStore.SaveSetting(key, defaultSetting);
                        }
                    }
                    var schema = MefHelper.LoadPlugInSettingSchema(plugInLocation);
                    if (!string.IsNullOrEmpty(schema))
                    {
                        settingStore.SaveSettingSchema(key, schema);
                    }
                });
                logger.LogInformation("Plugins successfully loaded.");
            }
            catch (Exception ex)
            {
                // If discovery itself throws, PlugIns is left empty, and derived services still
                // finish constructing.
                this.PlugIns = this.PlugIns ?? new List<T>();
                logger.LogError(ex, "Error occured while loading content convertors." + ex.ToString());
            }
        }
    }
}
