using System.Collections.Generic;
using System.Threading.Tasks;
using Obroren.Functional;
using Obroren.PlugIns;

namespace Obroren.NotificationService.Abstractions
{
    /// <summary>
    /// A notification plug-in (mail, messenger, ...). NotificationMethod is the name callers route by.
    /// </summary>
    public interface INotificationPlugIn : IPlugIn
    {
        string NotificationMethod { get; }
        Task<Result> NotifyAsync(Dictionary<string, string> receiverInfo, string subject, string message);
        void SettingsChanged(Dictionary<string, object> options);
    }
}
