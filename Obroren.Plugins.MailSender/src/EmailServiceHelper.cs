/*
 * Converts the loosely typed option dictionary into an SmtpSettings object. Each key is copied
 * only when present, so any missing key keeps its SmtpSettings default.
 */
namespace Obroren.Plugins.MailSender {
    internal static class EmailServiceHelper {
        public static SmtpSettings TranslateSettings(Dictionary<string, object> options) {
            var retVal = new SmtpSettings();

            if (options.ContainsKey("ClientLocalDomain")) {
                // The as-cast gives null for a non-string value, and that null replaces the
                // default.
                retVal.ClientLocalDomain = options["ClientLocalDomain"] as string;
            }

            if (options.ContainsKey("Port")) {
                // Going through ToString lets both a boxed int 587 and the string "587" work;
                // non-numeric text throws FormatException and a null value throws
                // NullReferenceException.
                retVal.Port = int.Parse(options["Port"].ToString()!);
            }

            if (options.ContainsKey("HostName")) {
                retVal.HostName = options["HostName"] as string;
            }

            if (options.ContainsKey("UseSSL")) {
                // bool.Parse accepts "true" or "false" in any case; other text throws.
                retVal.UseSSL = bool.Parse(options["UseSSL"].ToString()!);
            }

            if (options.ContainsKey("CridentialUserName")) {
                retVal.CridentialUserName = options["CridentialUserName"] as string;
            }

            if (options.ContainsKey("CridentialPassword")) {
                retVal.CridentialPassword = options["CridentialPassword"] as string;
            }

            if (options.ContainsKey("FromEmailAddress")) {
                retVal.FromEmailAddress = options["FromEmailAddress"] as string;
            }

            if (options.ContainsKey("FromFullName")) {
                retVal.FromFullName = options["FromFullName"] as string;
            }

            return retVal;
        }
    }
}
