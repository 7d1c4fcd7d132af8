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

    [Fact]
    public async Task Admin_creates_a_repository_and_MKCOL_and_PROPFIND_work_in_it()
    {
        await server.CreateRepoAsync("startrepo");
        var admin = await server.AdminAsync();
        var mkcol = await admin.SendAsync(new HttpRequestMessage(new HttpMethod("MKCOL"), "/startrepo/folder/"));
        Assert.Equal(HttpStatusCode.Created, mkcol.StatusCode);
        var propfind = new HttpRequestMessage(new HttpMethod("PROPFIND"), "/startrepo/");
        propfind.Headers.Add("Depth", "1");
        var response = await admin.SendAsync(propfind);
        Assert.Equal((HttpStatusCode)207, response.StatusCode);
        Assert.Contains("/startrepo/folder/", await response.Content.ReadAsStringAsync());
    }
}
