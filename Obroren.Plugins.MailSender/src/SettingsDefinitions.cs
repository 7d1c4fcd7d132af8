/*
 * Holds the mail plug-in's fixed metadata: its display title, the notification method name it
 * answers to, default settings, and a JSON schema describing those settings.
 */
namespace Obroren.Plugins.MailSender {
    /// <summary>
    /// Title, routing name, default settings (the SmtpSettings defaults) and settings schema of the mail plug-in.
    /// </summary>
    internal static class SettingsDefinitions {
        public const string Title = "Mail Sender";

        /// <summary>
        /// Callers route by this string, and WriteAccessControlList sends share mail with "EMAIL".
        /// </summary>
        public const string NotificationType = "EMAIL";

        /// <summary>
        /// The =&gt; body builds a new dictionary on each read, so edits to one copy never change
        /// later defaults.
        /// </summary>
        public static Dictionary<string, object> DefaultSettings => new() {
            { "HostName", "127.0.0.1" }, { "Port", 25 }, { "UseSSL", false }, { "ClientLocalDomain", "" },
            { "CridentialUserName", "" }, { "CridentialPassword", "" }, { "FromEmailAddress", "" }, { "FromFullName", "" }
        };

        /// <summary>
        /// Describes the same eight keys as DefaultSettings, with types matching their defaults.
        /// </summary>
        public const string JsonSchema = "{\"schema\":{\"title\":\"Mail Settings\",\"type\":\"object\",\"properties\":{" +
            "\"HostName\":{\"type\":\"string\",\"title\":\"SMTP host\"},\"Port\":{\"type\":\"integer\",\"title\":\"SMTP port\"}," +
            "\"UseSSL\":{\"type\":\"boolean\",\"title\":\"Use SSL\"},\"ClientLocalDomain\":{\"type\":\"string\",\"title\":\"Client local domain\"}," +
            "\"CridentialUserName\":{\"type\":\"string\",\"title\":\"User name\"},\"CridentialPassword\":{\"type\":\"string\",\"title\":\"Password\"}," +
            "\"FromEmailAddress\":{\"type\":\"string\",\"title\":\"From address\"},\"FromFullName\":{\"type\":\"string\",\"title\":\"From name\"}}}}";
    }
}
