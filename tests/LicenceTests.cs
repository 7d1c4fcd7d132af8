/*
 * Runs against the shared server with no licence loaded: a document PUT is refused with 412 and a
 * restricted-mode message, while the licence endpoint still answers 200 with an empty
 * organization.
 */
using System.Net;
using System.Text;
using Xunit;

namespace Obroren.Tests;

[Collection("Server")]
public class LicenceTests(ServerFixture server)
{
    [Fact]
    public async Task Without_a_valid_licence_uploads_are_refused_and_the_licence_endpoint_answers()
    {
        await server.CreateRepoAsync("licrepo");
        var admin = await server.AdminAsync();
        var put = await admin.PutAsync("/licrepo/doc.txt", new StringContent("hello", Encoding.UTF8, "text/plain"));
        Assert.Equal(HttpStatusCode.PreconditionFailed, put.StatusCode);
        // Reason phrase and body are joined, so the check passes whichever of the two carries the
        // message.
        Assert.Contains("not allowed in RECTRICTED Mode", put.ReasonPhrase + await put.Content.ReadAsStringAsync());

        var licence = await admin.GetAsync("/dapi/App/license");
        Assert.Equal(HttpStatusCode.OK, licence.StatusCode);
        Assert.Contains("\"organization\":\"\"", await licence.Content.ReadAsStringAsync());
    }
}
