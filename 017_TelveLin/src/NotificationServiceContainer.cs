using Obroren.Base.Interfaces;
using Obroren.PlugIns;
using Obroren.Storage.Abstractions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelveLin
{
    /// <summary>
    /// Plug-ins are grouped by their NotificationMethod string. Several plug-ins can share one
    /// method, and all of them are called.
    /// </summary>
    class NotificationServiceContainer : PlugInService<INotificationService>, INotificationServiceContainer, IService
    {
        public NotificationServiceContainer(ISettingStore settingStore, ILogger logger, IStorageService storageService, string plugsinLocation) : base(settingStore, logger, storageService, plugsinLocation)
        {
        }

        List<string> INotificationServiceContainer.NotificationMethods
        {
            get
            {
                // Upper-casing before Distinct merges methods that differ only in case, e.g.
                // "email" and "Email" become one "EMAIL".
                return this.PlugIns.Select(n => n.NotificationMethod.ToUpperInvariant()).Distinct().ToList();
            }
        }

        void INotificationServiceContainer.Notify(Dictionary<string, string> receiverInfo, string notificationMethod, string subject, string message)
        {
            this.PlugIns.ForEach(n =>
            {
                if (n.NotificationMethod.Equals(notificationMethod, StringComparison.OrdinalIgnoreCase))
                {
                    // Each plug-in's settings are read again for every notification, using its
                    // ToString() key.
                    n.Notify(_settingStore.ReadSettingsAsJson(n.ToString()), receiverInfo, subject, message);
                }
            });
        }
    }
}
