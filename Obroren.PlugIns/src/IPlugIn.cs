using System.Collections.Generic;

namespace Obroren.PlugIns
{
	/// <summary>
	/// Common contract of every plug-in: a title, its default settings and the JSON schema of those settings.
	/// </summary>
	public interface IPlugIn
	{
		string Title { get; }
		Dictionary<string, object> DefaultSettings { get; }
		string SettingsJsonSchema { get; }
	}
}
