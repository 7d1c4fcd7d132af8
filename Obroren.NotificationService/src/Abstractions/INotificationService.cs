using System.Collections.Generic;
using System.Threading.Tasks;
using Obroren.Functional;

namespace Obroren.NotificationService.Abstractions
{
    /// <summary>
    /// Sends a notification through the plug-ins of the given method (e.g. "EMAIL").
    /// </summary>
    public interface INotificationService
    {
        Task<Result> NotifyAsync(Dictionary<string, string> receiverInfo, string notificationMethod, string subject, string message);
    }
}
