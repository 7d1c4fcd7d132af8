using System;

namespace Obroren.PlugIns
{
	/// <summary>
	/// Raised by plug-ins for expected failures (e.g. unreadable input).
	/// </summary>
	public class PlugInException : Exception
	{
		public PlugInException(string message) : base(message) { }
		public PlugInException(string message, Exception innerException) : base(message, innerException) { }
	}
}
