/*
 * Names the available notification methods and sends a subject and message through one of them.
 */
using System.Collections.Generic;

namespace Obroren.Base.Interfaces
{
    public interface INotificationServiceContainer : IService
    {
        List<string> NotificationMethods { get; }

        void Notify(Dictionary<string, string> receiverInfo, string notificationMethod, string subject, string message);
    }
}
