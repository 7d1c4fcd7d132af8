using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Obroren.PlugIns
{
	/// <summary>
	/// Extracts the plain text of documents of the InputTypes (file extensions) for indexing.
	/// </summary>
	public interface ITextExtractor
	{
		List<string>? InputTypes { get; }
		Dictionary<string, object> DefaultSettings { get; }
		string SettingsJsonSchema { get; }
		Task<Stream> GetTextStreamAsync(string inputType, Stream stream, Dictionary<string, object> options);
	}
}
