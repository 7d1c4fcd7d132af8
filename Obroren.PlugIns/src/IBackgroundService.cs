using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Obroren.PlugIns
{
	/// <summary>
	/// A job run periodically by the background service container.
	/// </summary>
	public interface IBackgroundService
	{
		Task ExecuteAsync(CancellationToken cancelToken);
		void SettingsChanged(Dictionary<string, object> keyValues);
	}
}
