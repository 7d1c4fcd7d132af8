using Microsoft.Extensions.Logging;
using Obroren.PlugIns;

namespace TelveLin.BackgroundServiceContainer
{
    /// <summary>
    /// Holds the registered background jobs and runs one pass of each. A failing job is logged and
    /// does not stop the others.
    /// </summary>
    public class BackgroundServiceContainer
    {
        private readonly List<IBackgroundService> _backgroundServices;
        private readonly ILogger _logger;

        public BackgroundServiceContainer(List<IBackgroundService> backgroundServices, ILogger<IBackgroundService> logger)
        {
            _backgroundServices = backgroundServices;
            _logger = logger;
        }

        public Task ExecuteAsync(CancellationToken cancelToken) =>
            Task.WhenAll(_backgroundServices.Select(service => ExecuteAsync(service, cancelToken)));

        private async Task ExecuteAsync(IBackgroundService service, CancellationToken cancelToken)
        {
            try
            {
                await service.ExecuteAsync(cancelToken);
            }
            catch (Exception ex) when (!cancelToken.IsCancellationRequested)
            {
                _logger.LogError(ex, "Background service " + service.GetType().Name + " failed.");
            }
        }
    }
}
