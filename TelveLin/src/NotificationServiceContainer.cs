/*
 * Exposes INotificationPlugIn plug-ins as an INotificationService. The constructor seeds each
 * plug-in's stored settings and schema, and NotificationMethods lists the methods the plug-ins
 * offer. NotifyAsync sends a message through every plug-in whose method matches, rereading each
 * one's settings first.
 */
using Obroren.Base;
using Obroren.Functional;
using Obroren.NotificationService.Abstractions;
using PlugInHelper;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace TelveLin
{
    public class NotificationServiceContainer : PlugInService<INotificationPlugIn>, INotificationService
    {
        private readonly ISettingStore _settingStore;

        /// <summary>
        /// Loads the plug-ins from PlugInsLocation/INotificationPlugIn. Defaults are saved only when no
        /// setting exists, so stored edits survive a restart; the schema is saved on every load.
        /// </summary>
        public NotificationServiceContainer(ISettingStore settingStore, ILogger<NotificationServiceContainer> logger) : base(logger, Path.Combine(settingStore.StartupSettings.PlugInsLocation, "INotificationPlugIn"))
        {
            _settingStore = settingStore;
            foreach (var plugIn in PlugIns)
            {
                var key = plugIn.ToString() ?? string.Empty;
                if (!settingStore.SettingExists(key))
                {
                    // Wait() blocks the constructor until each save completes, so the settings
                    // exist before NotifyAsync can run.
                    settingStore.SaveSettingAsync(key, plugIn.DefaultSettings).Wait();
                }
                settingStore.SaveSettingSchemaAsync(key, plugIn.SettingsJsonSchema).Wait();
            }
        }

        public List<string> NotificationMethods
        {
            get
            {
                // Values are upper-cased before Distinct, so plug-ins reporting "email" and
                // "Email" yield the single entry "EMAIL".
                return this.PlugIns.Select(n => n.NotificationMethod.ToUpperInvariant()).Distinct().ToList();
            }
        }

        async Task<Result> INotificationService.NotifyAsync(Dictionary<string, string> receiverInfo, string notificationMethod, string subject, string message)
        {
            Result? failure = null;
            foreach (var n in this.PlugIns)
            {
                if (n.NotificationMethod.Equals(notificationMethod, StringComparison.OrdinalIgnoreCase))
                {
                    // Settings are reread before every send, so edits in the store apply without a
                    // restart. A null read falls back to the plug-in's DefaultSettings.
                    n.SettingsChanged(await _settingStore.ReadSettingsDictionaryAsync(n.ToString()) ?? n.DefaultSettings);
                    var result = await n.NotifyAsync(receiverInfo, subject, message);
                    if (!result.IsSuccess)
                    {
                        // Every matching plug-in still runs after a failure, and only the first
                        // failure is returned. When no plug-in matches the method, the result is
                        // Ok.
                        failure ??= result;
                    }
                }
            }
            return failure ?? Result.Ok();
        }
    }
}
