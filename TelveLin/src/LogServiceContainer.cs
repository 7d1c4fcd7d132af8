/*
 * Adds each loaded IObrorenLogProvider plug-in to a logging factory, first initializing it with
 * the settings stored under its ToString() key. The plug-ins are discovered earlier, by the
 * PlugInService base constructor.
 */
using Obroren.Base.Interfaces;
using Obroren.PlugIns;
using Obroren.Storage.Abstractions;
using Microsoft.Extensions.Logging;
using System;

namespace TelveLin
{
    public class LogServiceContainer : PlugInService<IObrorenLogProvider>
    {

        public LogServiceContainer(ISettingStore settingStore, ILogger logger, IStorageService storageService, string plugsinLocation) : base(settingStore, logger, storageService, plugsinLocation)
        {

        }
        public void RegisterLoggers(ILoggerFactory factory)
        {
            try
            {
                _logger.LogInformation("Finding plugin loggers...");
                // An exception from one plug-in ends this loop, so plug-ins after it are not
                // registered, and the error is only logged.
                this.PlugIns.ForEach(plugInLogger => {
                    var key = plugInLogger.ToString();
                    plugInLogger.Initialize(_settingStore.ReadSettingsAsJson(key));
                    _logger.LogInformation("Logger availble:" + key);
                    factory.AddProvider(plugInLogger);
                });
                _logger.LogInformation("Plugin loggers successfully loaded.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occured while loading logger." + ex.ToString());
            }
        }
    }
}
