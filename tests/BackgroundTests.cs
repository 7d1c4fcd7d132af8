/*
 * End-to-end tests that change a shared test server over HTTP or through its operations, then wait
 * for the timed background jobs to index, preview or log the change. Each test makes its own
 * repository and polls SEARCH, PREVIEW or the logs endpoint until the expected result appears.
 */
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Obroren.Abstractions;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Xunit;

namespace Obroren.Tests;

/// <summary>
/// The xUnit collection shares one ServerFixture with the other classes in it, and tests in the
/// collection do not run in parallel. Distinct repository names keep each test's data apart.
/// </summary>
[Collection("Server")]
public class BackgroundTests(ServerFixture server)
{
    // Background jobs beat every ~2 s: read until the text shows up (at most 15 s).
    static async Task<string> PollAsync(Func<Task<string>> read, string expected)
    {
        // text starts empty, so at least one read happens. 60 tries 500 ms apart allow about 30 s
        // plus read time. The last text is returned even when expected never showed up, so the
        // caller's assertion reports the failure.
        var text = string.Empty;
        for (var i = 0; i < 60 && !text.Contains(expected); i++)
        {
            await Task.Delay(500);
            text = await read();
        }
        return text;
    }

    // RFC 5323 basicsearch under the scope; Contains searches the full text (name, title, description, meta, content).
    static async Task<string> SearchAsync(HttpClient client, string scope, string where) =>
        await (await client.SendAsync(new HttpRequestMessage(new HttpMethod("SEARCH"), scope)
        {
            Content = new StringContent($"<D:searchrequest xmlns:D=\"DAV:\"><D:basicsearch><D:select><D:allprop/></D:select><D:from><D:scope><D:href>{scope}</D:href><D:depth>infinity</D:depth></D:scope></D:from><D:where>{where}</D:where></D:basicsearch></D:searchrequest>", Encoding.UTF8, "text/xml")
        })).Content.ReadAsStringAsync();

    /// <summary>
    /// The word is inserted without XML escaping, so it must hold no characters that XML treats
    /// specially.
    /// </summary>
    static string Contains(string text) => $"<D:contains><D:literal>{text}</D:literal></D:contains>";

    [Fact]
    public async Task Seeded_document_becomes_findable_by_SEARCH_on_title_description_and_meta()
    {
        await server.CreateRepoAsync("bgrepo");
        var doc = await server.SeedAsync("/bgrepo/", "report.txt", "plain words");
        // server.Services on the fixture exposes the operations used below, so the cast is needed
        // to reach the factory's service provider.
        var storage = ((WebApplicationFactory<Program>)server).Services.GetRequiredService<IStorageService>();
        await storage.SetPropertyValueAsync(doc.Path, PropertyNames.Title, "Zebratitle");
        await server.Services.SetDescriptionOperation.RunAsync(ServerFixture.Admin, doc.Path, "quokkadesc");
        await server.Services.MetaDataOperations.SetMetaAsync(ServerFixture.Admin, doc.Path, "project", new() { ["code"] = "narwhalmeta" });
        var admin = await server.AdminAsync();
        // The stored values are capitalized, such as "Zebratitle", while the searches use lower
        // case, so the test expects contains to ignore case.
        foreach (var word in new[] { "zebratitle", "quokkadesc", "narwhalmeta" })
            Assert.Contains("/bgrepo/report.txt", await PollAsync(() => SearchAsync(admin, "/bgrepo/", Contains(word)), "/bgrepo/report.txt"));
        // Two changes of an indexed document in one indexing pass leave one index entry.
        await server.Services.SetDescriptionOperation.RunAsync(ServerFixture.Admin, doc.Path, "capybaradesc");
        await server.Services.MetaDataOperations.SetMetaAsync(ServerFixture.Admin, doc.Path, "project", new() { ["code"] = "ibexmeta" });
        var found = await PollAsync(() => SearchAsync(admin, "/bgrepo/", Contains("ibexmeta")), "/bgrepo/report.txt");
        // Splitting on the path and skipping the first part leaves one part per occurrence. For
        // example, "a/bgrepo/report.txtb" gives ["a","b"], one part after Skip, so Single needs
        // the path exactly once.
        Assert.Single(found.Split("/bgrepo/report.txt").Skip(1));
        // A "not" condition excludes: the document is not owned by nobody.
        Assert.Contains("/bgrepo/report.txt", await SearchAsync(admin, "/bgrepo/", $"<D:and>{Contains("ibexmeta")}</D:and><D:not><D:eq><D:prop><D:owner/></D:prop><D:literal>nobody</D:literal></D:eq></D:not>"));
    }

    [Fact]
    public async Task Rescan_makes_a_document_written_on_disk_findable_and_needs_an_administrator()
    {
        await server.CreateRepoAsync("bgscan");
        var admin = await server.AdminAsync();
        await server.SeedAsync("/bgscan/", "seeded.txt", "x");
        // Waiting for the seeded file first shows that indexing has reached this repository before
        // the disk write.
        Assert.Contains("/bgscan/seeded.txt", await PollAsync(() => SearchAsync(admin, "/bgscan/", Contains("seeded")), "/bgscan/seeded.txt"));
        // The write goes straight into the repository folder and bypasses the server, so the next
        // line expects no hit. That check runs once, without polling.
        File.WriteAllText(Path.Combine(server.Path("repos"), "bgscan", "walrusfile.txt"), "on disk");
        Assert.DoesNotContain("walrusfile", await SearchAsync(admin, "/bgscan/", Contains("walrusfile")));

        var user = await server.UserAsync("bgscanuser");
        Assert.Equal(HttpStatusCode.Unauthorized, (await user.PostAsync("/dapi/Indexing/Rescan/bgscan/", null)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsync("/dapi/Indexing/Rescan/bgscan/", null)).StatusCode);
        // The rescan's indexing also happens in a background pass, so the result is polled.
        Assert.Contains("/bgscan/walrusfile.txt", await PollAsync(() => SearchAsync(admin, "/bgscan/", Contains("walrusfile")), "/bgscan/walrusfile.txt"));
    }

    [Fact]
    public async Task Image_gets_a_thumbnail_served_by_PREVIEW()
    {
        // 1x1 PNG; the thumbnail converter draws it over the shipped /res/arrow1.png.
        var png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");
        var admin = await server.AdminAsync();
        await server.CreateRepoAsync("bgprev");
        await server.Services.PutNewOperation.RunAsync(ServerFixture.Admin, new ContainerPath("/bgprev/"), png, "pic.png", true, string.Empty, string.Empty);

        HttpResponseMessage response = null!;
        // response starts null, so ?. yields a null status that is not OK and the first request is
        // sent. Up to 60 tries are made, 500 ms apart.
        for (var i = 0; i < 60 && response?.StatusCode != HttpStatusCode.OK; i++)
        {
            await Task.Delay(500);
            response = await admin.SendAsync(new HttpRequestMessage(new HttpMethod("PREVIEW"), "/bgprev/pic.png?preview=tmb.jpg"));
        }
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var jpeg = await response.Content.ReadAsByteArrayAsync();
        // FF D8 is the JPEG start-of-image marker, so the thumbnail body must begin as a JPEG.
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg[..2]);
    }

    [Fact]
    public async Task Action_shows_up_in_GetLogs()
    {
        await server.CreateRepoAsync("bglog");
        await server.SeedAsync("/bglog/", "logged.txt", "x");
        var admin = await server.AdminAsync();
        // actionType=* asks for entries of every action type. The path is checked in the same text
        // the poll returned.
        var logs = await PollAsync(() => admin.GetStringAsync("/dapi/Repos/GetLogs/bglog/logged.txt?actionType=*"), "administrator");
        Assert.Contains("/bglog/logged.txt", logs);
        // The ACL response is not checked. The log query below filters to the
        // ReplaceAccessControlInformation action and waits for the granted user's name.
        await admin.SendAsync(new HttpRequestMessage(new HttpMethod("ACL"), "/bglog/logged.txt") { Content = new StringContent("<D:acl xmlns:D=\"DAV:\"><D:ace><D:principal><D:href>bgloguser</D:href></D:principal><D:grant><D:privilege><D:read/></D:privilege></D:grant></D:ace></D:acl>", Encoding.UTF8, "text/xml") });
        Assert.Contains("bgloguser", await PollAsync(() => admin.GetStringAsync("/dapi/Repos/GetLogs/bglog/logged.txt?actionType=ReplaceAccessControlInformation"), "bgloguser"));
    }

    [Fact]
    public async Task Range_search_on_content_length_keeps_the_comparison_direction()
    {
        await server.CreateRepoAsync("bgrange");
        await server.SeedAsync("/bgrange/", "small.txt", "abc");
        await server.SeedAsync("/bgrange/", "large.txt", "abcdefghij");
        var admin = await server.AdminAsync();
        string Size(string op) => $"<D:{op}><D:prop><D:getcontentlength/></D:prop><D:literal>5</D:literal></D:{op}>";
        // small.txt holds 3 bytes and large.txt 10. So gte 5 must list only large (10 ≥ 5) and lt
        // 5 only small (3 < 5), and swapped operands would invert both results.
        var gte = await PollAsync(() => SearchAsync(admin, "/bgrange/", Size("gte")), "/bgrange/large.txt");
        Assert.Contains("/bgrange/large.txt", gte);
        Assert.DoesNotContain("/bgrange/small.txt", gte);
        var lt = await PollAsync(() => SearchAsync(admin, "/bgrange/", Size("lt")), "/bgrange/small.txt");
        Assert.Contains("/bgrange/small.txt", lt);
        Assert.DoesNotContain("/bgrange/large.txt", lt);
    }
}
