#nullable enable

using System.Collections.Generic;

namespace Obroren.PlugIns
{
	/// <summary>
	/// Interface for notification plugins.
	/// </summary>
	public interface INotificationService : IPlugIn
	{
		/// <summary>
		/// Is a menaingful noame for the notification method. It could be Telegram, Mail, etc. which will be displayed in the configuaration
		/// </summary>
		public string NotificationMethod { get; }

		/// <summary>
		/// Will be called when the plugin should send a notification.
		/// </summary>
		/// <param name="settings">The global user settings for the notification.</param>
		/// <param name="receiverInfo">The extra informations to get for every contact.</param>
		/// <param name="subject">The subject of the notificaion.</param>
		/// <param name="message">The content itself of the message.</param>
		void Notify(Dictionary<string, object> settings, Dictionary<string, string> receiverInfo, string subject, string message);
	}
}
