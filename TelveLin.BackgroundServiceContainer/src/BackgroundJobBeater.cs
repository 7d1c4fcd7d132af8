/*
 * Runs one pass of every registered background job through the shared container, waits two seconds
 * and repeats until the host stops. Each pass is awaited before the next wait, so passes never
 * overlap.
 */
using Microsoft.Extensions.Hosting;

namespace TelveLin.BackgroundServiceContainer
{
    /// <summary>
    /// Hosted service that runs a pass of the background jobs every couple of seconds until shutdown.
    /// </summary>
    public class BackgroundJobBeater : BackgroundService
    {
        private static readonly TimeSpan BeatInterval = TimeSpan.FromSeconds(2);
        private readonly BackgroundServiceContainer _backgroundServiceContainer;

        public BackgroundJobBeater(BackgroundServiceContainer backgroundServiceContainer)
        {
            _backgroundServiceContainer = backgroundServiceContainer;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            try
            {
                while (!stoppingToken.IsCancellationRequested)
                {
                    // Waiting first puts the first pass two seconds after start. A stop during the
                    // wait throws, and the filter below ends the loop without an error.
                    await Task.Delay(BeatInterval, stoppingToken);
                    await _backgroundServiceContainer.ExecuteAsync(stoppingToken);
                }
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
            }
        }
    }
}
