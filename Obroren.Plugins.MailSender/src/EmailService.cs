/*
 * Sends one notification as an email over SMTP, exported as a notification plug-in through
 * System.Composition. SettingsChanged must run before NotifyAsync, because it builds the SMTP
 * settings that NotifyAsync reads for every send. Each NotifyAsync call picks the recipient from
 * the receiver info, builds a new client and message, and sends once. Failures come back as a
 * failed Result instead of being thrown.
 */
using System.Composition;
using System.Net;
using System.Net.Mail;
using Obroren.Functional;
using Obroren.NotificationService.Abstractions;

namespace Obroren.Plugins.MailSender;

[Export(typeof(INotificationPlugIn))]
public class EmailService : INotificationPlugIn {
    /// <summary>
    /// Null until SettingsChanged runs, and replaced in full on each later change.
    /// </summary>
    private SmtpSettings? _smtpSettings;

    string Obroren.PlugIns.IPlugIn.Title => SettingsDefinitions.Title;

    public string NotificationMethod => SettingsDefinitions.NotificationType;

    public Dictionary<string, object> DefaultSettings => SettingsDefinitions.DefaultSettings;

    public string SettingsJsonSchema => SettingsDefinitions.JsonSchema;

    public async Task<Result> NotifyAsync(Dictionary<string, string> receiverInfo, string subject, string message) {
        try {
            var email = GetEmail(receiverInfo);

            // A receiver with no email key, or a blank value, counts as a success, so it is not
            // reported as a delivery error.
            if (string.IsNullOrWhiteSpace(email)) {
                return Result.Ok();
            }

            var client = new SmtpClient {
                EnableSsl = _smtpSettings.UseSSL,
                Port = _smtpSettings.Port,
                Host = _smtpSettings.HostName,
                UseDefaultCredentials = false,
                Credentials = new NetworkCredential(_smtpSettings.CridentialUserName,
                    _smtpSettings.CridentialPassword),
            };

            // The body is sent as HTML only if it contains a closing html tag in any letter case,
            // so a body ending in "</HTML>" matches and anything else goes as plain text.
            var mailMessage = new MailMessage {
                BodyEncoding = System.Text.Encoding.UTF8,
                SubjectEncoding = System.Text.Encoding.UTF8,
                From = new MailAddress(_smtpSettings.FromEmailAddress),
                Subject = subject,
                IsBodyHtml = message.ToLowerInvariant().Contains("</html>"),
                Body = message
            };

            mailMessage.To.Add(email);

            await client.SendMailAsync(mailMessage);

            return Result.Ok();
        }

        catch (SmtpException smtpException) {
            var errorMessage = smtpException.Message;

            if (smtpException.InnerException != null) {
                // The inner message is appended with no separator, so network-level causes still
                // reach the Result text.
                errorMessage += smtpException.InnerException.Message;
            }

            return Result.Fail(errorMessage);
        }
        catch (Exception ex) {
            return Result.Fail(ex);
        }
    }


    public void SettingsChanged(Dictionary<string, object> options) {
        _smtpSettings = EmailServiceHelper.TranslateSettings(options);
    }

    /// <summary>
    /// Returns the value of the first key equal to EMAIL or EMAILADDRESS, ignoring case, in
    /// dictionary enumeration order; a null value or no match gives an empty string.
    /// </summary>
    private static string GetEmail(Dictionary<string, string> receiverInfo) {
        return
            (from key in receiverInfo.Keys
             where key.Equals("EMAIL", StringComparison.OrdinalIgnoreCase) ||
                   key.Equals("EMAILADDRESS", StringComparison.OrdinalIgnoreCase)
             select receiverInfo[key] ?? string.Empty).FirstOrDefault() ?? string.Empty;
    }
}
