namespace Obroren.Plugins.MailSender {
    /// <summary>
    /// Unset values fall back to port 25 on the local loopback host, without SSL, with empty
    /// credentials.
    /// </summary>
    internal class SmtpSettings {

        public string ClientLocalDomain { get; set; } = "";

        public int Port { get; set; } = 25;

        public string HostName { get; set; } = "127.0.0.1";

        public bool UseSSL { get; set; } = false;

        public string CridentialUserName { get; set; } = string.Empty;

        public string CridentialPassword { get; set; } = string.Empty;

        public string FromEmailAddress { get; set; } = "";
        public string FromFullName { get; set; } = "";
    }
}
