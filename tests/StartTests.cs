/*
 * Smoke test on the shared server fixture. OPTIONS on the root must succeed and list PROPFIND in
 * its Allow header, and the languages endpoint under /dapi/App must answer OK.
 */
using System.Net;
using Xunit;

namespace Obroren.Tests;

[Collection("Server")]
public class StartTests(ServerFixture server)
{
    [Fact]
    public async Task Program_starts_and_answers_OPTIONS_and_dapi_App()
    {
        var client = server.CreateClient();
        var options = await client.SendAsync(new HttpRequestMessage(HttpMethod.Options, "/"));
        Assert.Equal(HttpStatusCode.OK, options.StatusCode);
        Assert.Contains("PROPFIND", options.Content.Headers.Allow);
        var languages = await client.GetAsync("/dapi/App/languages");
        Assert.Equal(HttpStatusCode.OK, languages.StatusCode);
    }
}
