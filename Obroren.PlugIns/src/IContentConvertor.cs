using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Obroren.PlugIns
{
	/// <summary>
	/// Converts documents of the InputTypes (file extensions) to OutputType.
	/// </summary>
	public interface IContentConvertor : IPlugIn
	{
		List<string> InputTypes { get; }
		string OutputType { get; }
		Task<Stream> ConvertAsync(string fileName, Stream stream, string templateName, Func<string, Task<byte[]>> resourceLoader, Dictionary<string, object> options);
	}
}
