using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Obroren.Abstractions
{
    /// <summary>
    /// Hands the resources the operations change to the background services. Each service creates
    /// its own named queue with the actions it wants; Enqueue puts the resource on every queue
    /// subscribed to the action, and only there.
    /// </summary>
    public class ActionQueue
    {
        private readonly ConcurrentDictionary<string, (HashSet<UserAction> Actions, ConcurrentQueue<IResourceInfo> Queue)> _services = new();

        /// <summary>
        /// Creates the named queue, or replaces its actions when it exists; queued items stay.
        /// </summary>
        public void CreateServiceQue(string serviceName, HashSet<UserAction> actions) =>
            _services.AddOrUpdate(serviceName, _ => (new HashSet<UserAction>(actions), new ConcurrentQueue<IResourceInfo>()),
                (_, s) => (new HashSet<UserAction>(actions), s.Queue));

        public void Enqueue(UserAction action, IResourceInfo resourceInfo)
        {
            foreach (var service in _services.Values.Where(s => s.Actions.Contains(action)))
                service.Queue.Enqueue(resourceInfo);
        }

        /// <summary>
        /// Puts the resource on one named queue whatever its actions; an unknown name is ignored.
        /// </summary>
        public void EnqueueToService(string serviceName, IResourceInfo resourceInfo)
        {
            if (_services.TryGetValue(serviceName, out var service))
                service.Queue.Enqueue(resourceInfo);
        }

        /// <summary>
        /// The next resource of the named queue, or null when it is empty or unknown.
        /// </summary>
        public IResourceInfo? Dequeue(string serviceName) =>
            _services.TryGetValue(serviceName, out var service) && service.Queue.TryDequeue(out var item) ? item : null;

        public int QueueCount(string serviceName) =>
            _services.TryGetValue(serviceName, out var service) ? service.Queue.Count : 0;
    }
}
