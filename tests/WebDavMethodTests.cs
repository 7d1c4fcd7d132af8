/*
 * Exercises the WebDAV endpoints of the test server over HTTP, with a separate repository for each
 * test so tests in the Server collection share no documents. Req builds a request for any method
 * with an optional XML body and header strings of the form "Name: value". RepoAsync creates a
 * repository, seeds each named document with ten digits and returns an admin client. Tests check
 * status codes and parse responses as XML in the DAV: namespace, or as JSON when Accept asks for
 * it.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using Xunit;

namespace Obroren.Tests;

[Collection("Server")]
public class WebDavMethodTests(ServerFixture server)
{
    /// <summary>
    /// D + "href" gives the name {DAV:}href for LINQ to XML queries.
    /// </summary>
    static readonly XNamespace D = "DAV:";

    /// <summary>
    /// Each header string is split at the first ": " only, so values may contain colons. A header
    /// that the request header collection refuses, such as a content header, is added to the
    /// content headers instead.
    /// </summary>
    static HttpRequestMessage Req(string method, string url, string? body = null, params string[] headers)
    {
        var request = new HttpRequestMessage(new HttpMethod(method), url);
        // The body is sent in UTF-8 with media type text/xml.
        if (body != null) request.Content = new StringContent(body, Encoding.UTF8, "text/xml");
        foreach (var h in headers.Select(h => h.Split(": ", 2)))
            if (!request.Headers.TryAddWithoutValidation(h[0], h[1])) request.Content!.Headers.TryAddWithoutValidation(h[0], h[1]);
        return request;
    }

    /// <summary>
    /// Every seeded document holds "0123456789", ten bytes, which the length and range checks below
    /// rely on.
    /// </summary>
    async Task<HttpClient> RepoAsync(string repo, params string[] docs)
    {
        await server.CreateRepoAsync(repo);
        foreach (var doc in docs) await server.SeedAsync($"/{repo}/", doc, "0123456789");
        return await server.AdminAsync();
    }

    [Fact]
    public async Task Options_and_Propfind_depth_0_and_1_in_xml_and_json()
    {
        var admin = await RepoAsync("davmpf", "a.txt");
        var options = await admin.SendAsync(Req("OPTIONS", "/davmpf/"));
        Assert.Equal(HttpStatusCode.OK, options.StatusCode);
        // The DAV header reports compliance classes 1 and 2.
        Assert.Equal("1,2", options.Headers.GetValues("DAV").Single());
        var depth0 = await admin.SendAsync(Req("PROPFIND", "/davmpf/a.txt", null, "Depth: 0"));
        Assert.Equal((HttpStatusCode)207, depth0.StatusCode);
        var xml = XDocument.Parse(await depth0.Content.ReadAsStringAsync());
        // Depth 0 on a document gives one response, whose href is the request path.
        Assert.Equal("/davmpf/a.txt", xml.Root!.Element(D + "response")!.Element(D + "href")!.Value);
        Assert.Equal("10", xml.Descendants(D + "getcontentlength").Single().Value);
        Assert.Equal("text/plain", xml.Descendants(D + "getcontenttype").Single().Value);
        // A document's resourcetype holds a DAV:document child.
        Assert.NotNull(xml.Descendants(D + "resourcetype").Single().Element(D + "document"));
        // With Accept: application/json the multistatus comes back as JSON. response is an array,
        // here the collection first and then its document, and empty XML elements such as
        // collection become empty objects.
        var depth1 = await admin.SendAsync(Req("PROPFIND", "/davmpf/", null, "Depth: 1", "Accept: application/json"));
        Assert.Equal((HttpStatusCode)207, depth1.StatusCode);
        using var json = JsonDocument.Parse(await depth1.Content.ReadAsStringAsync());
        var responses = json.RootElement.GetProperty("multistatus").GetProperty("response").EnumerateArray().ToList();
        Assert.Equal(new[] { "/davmpf/", "/davmpf/a.txt" }, responses.Select(r => r.GetProperty("href").GetString()));
        Assert.Equal(JsonValueKind.Object, responses[0].GetProperty("propstat").GetProperty("prop").GetProperty("resourcetype").GetProperty("collection").ValueKind);
        // Asking only for current-user-privilege-set, the admin's first privilege entry holds an
        // "all" object.
        var privileges = await admin.SendAsync(Req("PROPFIND", "/davmpf/", "<D:propfind xmlns:D=\"DAV:\"><D:prop><D:current-user-privilege-set/></D:prop></D:propfind>", "Depth: 0", "Accept: application/json"));
        using var privilegeJson = JsonDocument.Parse(await privileges.Content.ReadAsStringAsync());
        var privilegeSet = privilegeJson.RootElement.GetProperty("multistatus").GetProperty("response")[0].GetProperty("propstat").GetProperty("prop").GetProperty("current-user-privilege-set");
        Assert.Equal(JsonValueKind.Object, privilegeSet.GetProperty("privilege")[0].GetProperty("all").ValueKind);
        var collections = await admin.SendAsync(Req("PROPFIND", "/davmpf/", "<D:propfind xmlns:D=\"DAV:\"><D:prop><D:principal-collection-set/></D:prop></D:propfind>", "Depth: 0", "Accept: application/json"));
        using var collectionsJson = JsonDocument.Parse(await collections.Content.ReadAsStringAsync());
        // The href array lists /users/ and then /roles/.
        Assert.Equal(new[] { "/users/", "/roles/" }, collectionsJson.RootElement.GetProperty("multistatus").GetProperty("response")[0].GetProperty("propstat").GetProperty("prop")
            .GetProperty("principal-collection-set").GetProperty("href").EnumerateArray().Select(h => h.GetString()));
        var named = await admin.SendAsync(Req("PROPFIND", "/davmpf/a.txt", "<D:propfind xmlns:D=\"DAV:\"><D:prop><D:displayname/></D:prop></D:propfind>", "Depth: 0"));
        Assert.Equal("a.txt", XDocument.Parse(await named.Content.ReadAsStringAsync()).Descendants(D + "displayname").Single().Value);
        // A truncated XML body gives 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.SendAsync(Req("PROPFIND", "/davmpf/a.txt", "<D:propfind xmlns:D=\"DAV:\"><D:prop>", "Depth: 0"))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.SendAsync(Req("PROPFIND", "/davmpf/none.txt", null, "Depth: 0"))).StatusCode);
    }

    [Fact]
    public async Task Mkcol_get_head_delete()
    {
        var admin = await RepoAsync("davmrw", "a.txt");
        Assert.Equal(HttpStatusCode.Created, (await admin.SendAsync(Req("MKCOL", "/davmrw/sub/"))).StatusCode);
        // A final segment ending in a dot is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.SendAsync(Req("MKCOL", "/davmrw/sub/bad."))).StatusCode);
        var get = await admin.GetAsync("/davmrw/a.txt");
        Assert.Equal(HttpStatusCode.OK, get.StatusCode);
        Assert.Equal("0123456789", await get.Content.ReadAsStringAsync());
        var etag = get.Headers.GetValues("ETag").Single();
        // Sending the ETag from the first GET back in If-None-Match gives 304.
        Assert.Equal(HttpStatusCode.NotModified, (await admin.SendAsync(Req("GET", "/davmrw/a.txt", null, "If-None-Match: " + etag))).StatusCode);
        var head = await admin.SendAsync(Req("HEAD", "/davmrw/a.txt"));
        Assert.Equal(HttpStatusCode.OK, head.StatusCode);
        // HEAD reports the full ten-byte length.
        Assert.Equal(10, head.Content.Headers.ContentLength);
        Assert.Equal(HttpStatusCode.NoContent, (await admin.SendAsync(Req("DELETE", "/davmrw/sub/"))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.SendAsync(Req("HEAD", "/davmrw/sub/"))).StatusCode);
        // HEAD on the server root answers 200.
        Assert.Equal(HttpStatusCode.OK, (await admin.SendAsync(Req("HEAD", "/"))).StatusCode);
        // bytes=2-4 is inclusive, so the ten digits give indexes 2, 3 and 4, which is "234", with
        // status 206.
        var range = await admin.SendAsync(Req("GET", "/davmrw/a.txt", null, "Range: bytes=2-4"));
        Assert.Equal(HttpStatusCode.PartialContent, range.StatusCode);
        Assert.Equal("234", await range.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.NoContent, (await admin.SendAsync(Req("DELETE", "/davmrw/a.txt"))).StatusCode);
        // A second DELETE of the same document gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.SendAsync(Req("DELETE", "/davmrw/a.txt"))).StatusCode);
    }

    [Fact]
    public async Task Post_and_patch_are_refused_in_restricted_mode()
    {
        var admin = await RepoAsync("davmup", "a.txt");
        // A multipart form upload and a resumable-upload PATCH are both expected to get 412 with
        // the same message.
        var form = new MultipartFormDataContent { { new StringContent("text"), "file", "p.txt" } };
        var patch = new HttpRequestMessage(HttpMethod.Patch, "/davmup/a.txt") { Content = new ByteArrayContent("abcd"u8.ToArray()) };
        patch.Content.Headers.ContentType = new("application/offset+octet-stream");
        // Upload-Length 4 matches the four bytes "abcd".
        foreach (var (name, value) in new[] { ("Tus-Resumable", "1.0.0"), ("Upload-Offset", "0"), ("Upload-Length", "4") }) patch.Headers.Add(name, value);
        foreach (var request in new[] { new HttpRequestMessage(HttpMethod.Post, "/davmup/") { Content = form }, patch })
        {
            var response = await admin.SendAsync(request);
            Assert.Equal(HttpStatusCode.PreconditionFailed, response.StatusCode);
            Assert.Contains("Document uploads are not allowed in RECTRICTED Mode.", await response.Content.ReadAsStringAsync());
        }
        // The seeded content is unchanged after both refused uploads.
        Assert.Equal("0123456789", await admin.GetStringAsync("/davmup/a.txt"));
    }

    [Fact]
    public async Task Copy_and_move()
    {
        var admin = await RepoAsync("davmcm", "a.txt");
        Assert.Equal(HttpStatusCode.Created, (await admin.SendAsync(Req("COPY", "/davmcm/a.txt", null, "Destination: /davmcm/b.txt"))).StatusCode);
        // The '+' in the Destination stays a literal plus: the listing shows a+b.txt.
        Assert.Equal(HttpStatusCode.Created, (await admin.SendAsync(Req("COPY", "/davmcm/a.txt", null, "Destination: /davmcm/a+b.txt"))).StatusCode);
        var listing = XDocument.Parse(await (await admin.SendAsync(Req("PROPFIND", "/davmcm/", null, "Depth: 1"))).Content.ReadAsStringAsync());
        Assert.Contains("/davmcm/a+b.txt", listing.Descendants(D + "href").Select(h => h.Value));
        Assert.Equal(HttpStatusCode.Created, (await admin.SendAsync(Req("MKCOL", "/davmcm/sub/"))).StatusCode);
        // MOVE to a new name answers 200, where COPY answered 201.
        Assert.Equal(HttpStatusCode.OK, (await admin.SendAsync(Req("MOVE", "/davmcm/b.txt", null, "Destination: /davmcm/sub/c.txt"))).StatusCode);
        Assert.Equal("0123456789", await admin.GetStringAsync("/davmcm/sub/c.txt"));
        Assert.Equal(HttpStatusCode.NotFound, (await admin.SendAsync(Req("HEAD", "/davmcm/b.txt"))).StatusCode);
        // With Depth infinity the copy of sub/ includes c.txt.
        Assert.Equal(HttpStatusCode.Created, (await admin.SendAsync(Req("COPY", "/davmcm/sub/", null, "Destination: /davmcm/sub2/", "Depth: infinity"))).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await admin.SendAsync(Req("HEAD", "/davmcm/sub2/c.txt"))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.SendAsync(Req("MOVE", "/davmcm/none.txt", null, "Destination: /davmcm/x.txt"))).StatusCode);
        // MOVE without a Destination header gives 412.
        Assert.Equal(HttpStatusCode.PreconditionFailed, (await admin.SendAsync(Req("MOVE", "/davmcm/a.txt"))).StatusCode);
    }

    /// <summary>
    /// Exclusive write lock with an owner href; both users send this body.
    /// </summary>
    const string LockBody = "<D:lockinfo xmlns:D=\"DAV:\"><D:lockscope><D:exclusive/></D:lockscope><D:locktype><D:write/></D:locktype><D:owner><D:href>admin</D:href></D:owner></D:lockinfo>";

    [Fact]
    public async Task Lock_refresh_unlock_and_locked_by_other()
    {
        var admin = await RepoAsync("davmlk", "a.txt");
        var other = await server.UserAsync("davmlkuser");
        // The second user is granted all privileges on the repository, so the refusals checked
        // below come while admin's lock is held.
        await admin.SendAsync(Req("ACL", "/davmlk/", "<D:acl xmlns:D=\"DAV:\"><D:ace><D:principal><D:href>davmlkuser</D:href></D:principal><D:grant><D:privilege><D:all/></D:privilege></D:grant></D:ace></D:acl>"));
        var lockResponse = await admin.SendAsync(Req("LOCK", "/davmlk/a.txt", LockBody, "Timeout: Second-600"));
        Assert.Equal(HttpStatusCode.OK, lockResponse.StatusCode);
        // The Lock-Token header carries the token in angle brackets, while the body's locktoken
        // holds it without them.
        var token = lockResponse.Headers.GetValues("Lock-Token").Single();
        var discovery = XDocument.Parse(await lockResponse.Content.ReadAsStringAsync());
        Assert.Equal(token.Trim('<', '>'), discovery.Descendants(D + "locktoken").Single().Value);
        Assert.Equal("Second-600", discovery.Descendants(D + "timeout").Single().Value);
        // A refresh is a LOCK with no body and the token in an If header; the new timeout of 300
        // seconds replaces 600.
        var refresh = await admin.SendAsync(Req("LOCK", "/davmlk/a.txt", null, $"If: ({token})", "Timeout: Second-300"));
        Assert.Equal(HttpStatusCode.OK, refresh.StatusCode);
        Assert.Equal("Second-300", XDocument.Parse(await refresh.Content.ReadAsStringAsync()).Descendants(D + "timeout").Single().Value);
        // While admin holds the lock, the other user gets 412 on LOCK, 403 on CHECKOUT and 412 on
        // UNLOCK even with admin's token.
        Assert.Equal(HttpStatusCode.PreconditionFailed, (await other.SendAsync(Req("LOCK", "/davmlk/a.txt", LockBody))).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await other.SendAsync(Req("CHECKOUT", "/davmlk/a.txt"))).StatusCode);
        Assert.Equal(HttpStatusCode.PreconditionFailed, (await other.SendAsync(Req("UNLOCK", "/davmlk/a.txt", null, "Lock-Token: " + token))).StatusCode);
        // Unlock through the body: the token sits in a D:href inside D:unlock, with no Lock-Token
        // header.
        Assert.Equal(HttpStatusCode.NoContent, (await admin.SendAsync(Req("UNLOCK", "/davmlk/a.txt", $"<D:unlock xmlns:D=\"DAV:\"><D:href>{token.Trim('<', '>')}</D:href></D:unlock>"))).StatusCode);
        // A truncated lockinfo body gives 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.SendAsync(Req("LOCK", "/davmlk/a.txt", "<D:lockinfo xmlns:D=\"DAV:\">"))).StatusCode);
        // After admin's unlock the other user can take the lock.
        var otherLock = await other.SendAsync(Req("LOCK", "/davmlk/a.txt", LockBody));
        Assert.Equal(HttpStatusCode.OK, otherLock.StatusCode);
        var otherToken = otherLock.Headers.GetValues("Lock-Token").Single().Trim('<', '>');
        // The unlock body also accepts the token in a D:lock-token element.
        Assert.Equal(HttpStatusCode.NoContent, (await other.SendAsync(Req("UNLOCK", "/davmlk/a.txt", $"<D:unlock xmlns:D=\"DAV:\"><D:lock-token>{otherToken}</D:lock-token></D:unlock>"))).StatusCode);
    }

    [Fact]
    public async Task Proppatch_sets_description_owner_meta_and_cutoff()
    {
        var admin = await RepoAsync("davmpp", "a.txt");
        await server.UserAsync("davmppowner");
        // Sets four properties at once: description, owner given as a user name, a meta.x record
        // with a code child, and cutoff with a CutoffDate child.
        var body = "<D:propertyupdate xmlns:D=\"DAV:\"><D:set><D:prop><D:description>Doc text</D:description><D:owner>davmppowner</D:owner><D:meta.x><D:code>X1</D:code></D:meta.x><D:cutoff><D:CutoffDate>2020-01-02</D:CutoffDate></D:cutoff></D:prop></D:set></D:propertyupdate>";
        var response = await admin.SendAsync(Req("PROPPATCH", "/davmpp/a.txt", body));
        Assert.Equal((HttpStatusCode)207, response.StatusCode);
        var statuses = XDocument.Parse(await response.Content.ReadAsStringAsync()).Descendants(D + "status").Select(s => s.Value).ToList();
        // One status per property, so four, and each must be 200.
        Assert.Equal(4, statuses.Count);
        Assert.All(statuses, s => Assert.StartsWith("HTTP/1.1 200", s));
        var named = "<D:propfind xmlns:D=\"DAV:\"><D:prop><D:description/><D:owner/><D:meta.x/></D:prop></D:propfind>";
        var props = XDocument.Parse(await (await admin.SendAsync(Req("PROPFIND", "/davmpp/a.txt", named, "Depth: 0"))).Content.ReadAsStringAsync());
        Assert.Equal("Doc text", props.Descendants(D + "description").Single().Value);
        // Contains rather than Equal, since the test only needs the owner value to include the
        // user name.
        Assert.Contains("davmppowner", props.Descendants(D + "owner").Single().Value);
        Assert.Equal("X1", props.Descendants(D + "meta.x").Single().Element(D + "code")!.Value);
        // The cut-off date is read back through /dapi/CutOff/ followed by the document path.
        Assert.Contains("2020-01-02", await admin.GetStringAsync("/dapi/CutOff/davmpp/a.txt"));
    }

    [Fact]
    public async Task Versioning_checkout_checkin_uncheckout_report_and_restore()
    {
        var admin = await RepoAsync("davmvc", "a.txt");
        Assert.Equal(HttpStatusCode.OK, (await admin.SendAsync(Req("VERSION-CONTROL", "/davmvc/a.txt"))).StatusCode);
        Assert.Equal(HttpStatusCode.Created, (await admin.SendAsync(Req("CHECKOUT", "/davmvc/a.txt"))).StatusCode);
        // UNCHECKOUT answers 204, and a second CHECKOUT then succeeds.
        Assert.Equal(HttpStatusCode.NoContent, (await admin.SendAsync(Req("UNCHECKOUT", "/davmvc/a.txt"))).StatusCode);
        Assert.Equal(HttpStatusCode.Created, (await admin.SendAsync(Req("CHECKOUT", "/davmvc/a.txt"))).StatusCode);
        var checkin = await admin.SendAsync(Req("CHECKIN", "/davmvc/a.txt"));
        Assert.Equal(HttpStatusCode.Created, checkin.StatusCode);
        var report = await admin.SendAsync(Req("REPORT", "/davmvc/a.txt", "<D:version-tree xmlns:D=\"DAV:\"><D:prop><D:version-name/></D:prop></D:version-tree>"));
        Assert.Equal((HttpStatusCode)207, report.StatusCode);
        // The version tree lists two versions, and the second href equals the Location header of
        // the check-in.
        var hrefs = XDocument.Parse(await report.Content.ReadAsStringAsync()).Root!.Elements(D + "response").Select(r => r.Element(D + "href")!.Value).ToList();
        Assert.Equal(2, hrefs.Count);
        Assert.Equal(checkin.Headers.Location!.OriginalString, hrefs[1]);
        // REPORT without a body gives 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.SendAsync(Req("REPORT", "/davmvc/a.txt"))).StatusCode);
        // RESTORE with no body or headers gives 412.
        Assert.Equal(HttpStatusCode.PreconditionFailed, (await admin.SendAsync(Req("RESTORE", "/davmvc/a.txt"))).StatusCode);
    }

    [Fact]
    public async Task Acl_search_and_preview()
    {
        var admin = await RepoAsync("davmas", "quarterly.txt");
        var reader = await server.UserAsync("davmasuser");
        // Before any ACL the new user gets 403 even on HEAD.
        Assert.Equal(HttpStatusCode.Forbidden, (await reader.SendAsync(Req("HEAD", "/davmas/quarterly.txt"))).StatusCode);
        var acl = "<D:acl xmlns:D=\"DAV:\"><D:ace><D:principal><D:href>davmasuser</D:href></D:principal><D:grant><D:privilege><D:read/></D:privilege></D:grant></D:ace></D:acl>";
        // Read is granted on the repository collection, and the document inside it then answers
        // the reader's HEAD with 200.
        Assert.Equal(HttpStatusCode.OK, (await admin.SendAsync(Req("ACL", "/davmas/", acl))).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await reader.SendAsync(Req("HEAD", "/davmas/quarterly.txt"))).StatusCode);
        await admin.SendAsync(Req("PROPPATCH", "/davmas/quarterly.txt", "<D:propertyupdate xmlns:D=\"DAV:\"><D:set><D:prop><D:meta.project><D:code>narwhalword</D:code></D:meta.project></D:prop></D:set></D:propertyupdate>"));
        var found = string.Empty;
        // The search is polled up to 60 times, 500 ms apart, about 30 seconds, because the meta
        // word written just before may not be found at once.
        for (var i = 0; i < 60 && !found.Contains("/davmas/quarterly.txt"); i++, await Task.Delay(500))
            found = await (await admin.SendAsync(Req("SEARCH", "/davmas/", "narwhalword"))).Content.ReadAsStringAsync();
        Assert.Equal("/davmas/quarterly.txt", XDocument.Parse(found).Descendants(D + "href").Single().Value);
        // PREVIEW of this text document gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.SendAsync(Req("PREVIEW", "/davmas/quarterly.txt"))).StatusCode);
    }
}
