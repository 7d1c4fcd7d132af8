/*
 * Smoke tests for the running program. The first checks that it answers OPTIONS with PROPFIND in
 * the Allow header and serves the languages endpoint. The second serves the UpdateServer folder
 * from the test output as static files on loopback. It then starts another program instance whose
 * Obroren:UpdateBaseUri setting points there, and checks that the UI and the starter repository
 * are installed and served. Both tests share the Server collection fixture.
 */
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.FileProviders;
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
    public async Task Start_installs_the_UI_and_starter_repository_of_the_update_server_and_serves_the_UI()
    {
        // The stand-in update server (stubs/UpdateServer, copied to the test output) served on loopback.
        await using var updateServer = WebApplication.Create();
        // Port 0 lets the system pick a free port; the test reads the bound address back through
        // Urls.Single() once the server has started.
        updateServer.Urls.Add("http://127.0.0.1:0");
        updateServer.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.Combine(AppContext.BaseDirectory, "UpdateServer")) });
        await updateServer.StartAsync();
        // A slash is appended so the configured base URI ends in '/'.
        using var program = server.Other(("Obroren:UpdateBaseUri", updateServer.Urls.Single() + "/"));
        var admin = await server.AdminAsync(program);
        var page = await admin.GetStringAsync("/starter/");
        Assert.Contains("placeholder page", page);
        // The starter page and the UI's index.html must return identical text.
        Assert.Equal(page, await admin.GetStringAsync("/ui/index.html"));
        Assert.Contains("\"path\":\"/starter/\"", await admin.GetStringAsync("/dapi/Repos"));
        Assert.Equal("Welcome to the starter repository.\n", await admin.GetStringAsync("/starter/welcome.txt"));
    }
}
