/*
 * Checks two plug-in paths of the running program. The content-conversion service must find a
 * thumbnail converter by input and output type, run it, and expose its default settings and schema
 * through the settings API. In the sharing flow, an ACL request whose entry carries an invitation
 * list must send a rendered email through the mail plug-in to a local SMTP server on a free port.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using netDumbster.smtp;
using Obroren.Base;
using Xunit;

namespace Obroren.Tests;

/// <summary>
/// Shares the one server with the other test classes, so settings written here stay in place for
/// them.
/// </summary>
[Collection("Server")]
public class PluginTests(ServerFixture server)
{
    // A 2x2 PNG.
    private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAFklEQVR4nGP8z8DAwMDAxMDAwMDAAAANHQEDasKb6QAAAABJRU5ErkJggg==");

    /// <summary>
    /// Wraps a JSON string as a UTF-8 request body with the application/json media type.
    /// </summary>
    static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");

    [Fact]
    public async Task Converter_plug_in_is_found_and_run_for_its_input_type_and_its_defaults_and_schema_are_stored()
    {
        // The running program's service, loading the thumbnail plug-in (Obroren.ContentConverters.ImageThumnailCreator) deployed under its PlugInsLocation.
        var service = ((WebApplicationFactory<Program>)server).Services.GetRequiredService<IContentConversionService>();
        // Lookups work both ways: by output "tmb.jpg" the inputs include "png", and by input "PNG"
        // the outputs include "tmb.jpg", so the input match ignores case.
        Assert.Contains("png", service.GetTypesByOutput("tmb.jpg"));
        Assert.Contains("tmb.jpg", service.GetTypesByInput("PNG"));
        // The upper-case extension is accepted here as well; the result must begin with FF D8, the
        // JPEG start marker.
        var output = (MemoryStream)await service.ConvertAsync("photo.PNG", "tmb.jpg", new MemoryStream(Png), string.Empty, name => Task.FromResult(Png));
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, output.ToArray()[..2]);
        // Asking for the settings of a pair that no converter serves throws.
        Assert.Throws<Obroren.Common.ObrorenException>(() => service.GetPlugInSettings("txt", "tmb.jpg"));

        var admin = await server.AdminAsync();
        const string key = "/dapi/Settings/Obroren.ContentConverters.ImageThumnailCreator.ImageThumnailCreator";
        // The stored default MaxFileSize is "5" through the service and in the settings endpoint's
        // JSON, and the ".schema" suffix returns the schema.
        Assert.Equal("5", service.GetPlugInSettings("png", "tmb.jpg")["MaxFileSize"].ToString());
        Assert.Contains("\"MaxFileSize\":\"5\"", await admin.GetStringAsync(key));
        Assert.Contains("Thumbnail Settings", await admin.GetStringAsync(key + ".schema"));
    }

    [Fact]
    public async Task Sharing_invitation_is_rendered_from_templates_and_mailed_through_the_mail_plug_in()
    {
        // Binding port 0 yields a free loopback port, which is released again so the SMTP server
        // can take it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        using var smtp = SimpleSmtpServer.Start(port);
        await server.CreateRepoAsync("plugrepo");
        var admin = await server.AdminAsync();
        Assert.Contains("Mail Settings", await admin.GetStringAsync("/dapi/Settings/Obroren.Plugins.MailSender.EmailService.schema"));
        // Points the mail plug-in at that local SMTP server and sets the sender address.
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsync("/dapi/Settings/Obroren.Plugins.MailSender.EmailService",
            Json($"{{\"HostName\":\"127.0.0.1\",\"Port\":{port},\"FromEmailAddress\":\"obroren@localhost\"}}"))).StatusCode);

        // A custom ACL method with a JSON body that grants read to one user and lists one
        // invitation email; the Accept header asks for a JSON reply.
        var acl = new HttpRequestMessage(new HttpMethod("ACL"), "/plugrepo/") { Content = Json(
            "{\"ace\":[{\"principal\":{\"href\":\"/users/plugfriend\"},\"grant\":{\"privilege\":[{\"read\":{}}]},\"invitationList\":{\"email\":[\"friend@localhost\"]}}]}") };
        acl.Headers.Add("Accept", "application/json");
        var response = await admin.SendAsync(acl);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);

        // Exactly one mail must arrive, addressed to the invited email and sent from the
        // configured address.
        var mail = Assert.Single(smtp.ReceivedEmail);
        Assert.Equal("friend@localhost", mail.ToAddresses.Single().Address);
        Assert.Equal("obroren@localhost", mail.FromAddress.Address);
        Assert.Equal("A document has been shared with you", mail.Subject);
        Assert.Contains("shared with you (read)", mail.MessageParts[0].BodyData);
        // Assert.Matches takes a regular expression, so the "+" lets the slash before "plugrepo"
        // repeat one or more times.
        Assert.Matches("<a href=\"http://localhost/users/+plugrepo/\">", mail.MessageParts[0].BodyData);
    }
}
