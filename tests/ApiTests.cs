/*
 * Integration tests of the dapi HTTP endpoints, run against the shared server fixture. Each test
 * logs in an administrator and, where a rule about rights is checked, a plain user; it then checks
 * status codes and parts of the JSON answers. Expect awaits a request and reads the body. If the
 * status differs, it fails with the method, URI, status and body; otherwise it returns the body
 * for content checks. Each test works in repositories and settings keys of its own, because all
 * tests share one server.
 */
using System.Net;
using System.Text;
using Obroren.Base;
using Obroren.Types;
using Xunit;

namespace Obroren.Tests;

/// <summary>
/// Tests in the same xUnit collection run one after another, not in parallel, so they do not race
/// on the one server.
/// </summary>
[Collection("Server")]
public class ApiTests(ServerFixture server)
{
    static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");

    static async Task<string> Expect(HttpStatusCode status, Task<HttpResponseMessage> call)
    {
        var response = await call;
        var body = await response.Content.ReadAsStringAsync();
        // The failure message carries the response body, so a wrong status shows the server's own
        // error text.
        Assert.True(status == response.StatusCode, $"{response.RequestMessage!.Method} {response.RequestMessage.RequestUri}: {(int)response.StatusCode} {body}");
        return body;
    }

    [Fact]
    public async Task App_answers_settings_and_the_current_user()
    {
        var admin = await server.AdminAsync();
        foreach (var path in new[] { "languages", "ServerInfo", "DefaultLanguage", "MimeTypes", "license" })
            await Expect(HttpStatusCode.OK, admin.GetAsync("/dapi/App/" + path));
        Assert.Contains("\"isAdministrator\":true", await Expect(HttpStatusCode.OK, admin.GetAsync("/dapi/App/CurrentUser")));
        var user = await server.UserAsync("apiuser");
        Assert.Contains("\"isAdministrator\":false", await Expect(HttpStatusCode.OK, user.GetAsync("/dapi/App/CurrentUser")));
        Assert.False(string.IsNullOrEmpty(await Expect(HttpStatusCode.OK, user.GetAsync("/dapi/App/GetTicket"))));
        // A client that is not logged in gets 404 for a ticket, not 401.
        await Expect(HttpStatusCode.NotFound, server.CreateClient().GetAsync("/dapi/App/GetTicket"));
    }

    [Fact]
    public async Task Settings_round_trip_and_only_admin_lists_them()
    {
        var admin = await server.AdminAsync();
        await Expect(HttpStatusCode.OK, admin.PutAsync("/dapi/Settings/apitest", Json("{\"a\":\"b\"}")));
        Assert.Contains("\"a\":\"b\"", await Expect(HttpStatusCode.OK, admin.GetAsync("/dapi/Settings/apitest")));
        await Expect(HttpStatusCode.OK, admin.GetAsync("/dapi/Settings/apitest.schema"));
        Assert.Contains("apitest", await Expect(HttpStatusCode.OK, admin.GetAsync("/dapi/Settings")));
        var user = await server.UserAsync("apiuser");
        // The test pins status 500 as the answer a plain user gets for the full settings list.
        await Expect(HttpStatusCode.InternalServerError, user.GetAsync("/dapi/Settings"));
    }

    [Fact]
    public async Task Repos_are_created_listed_cut_off_and_deleted()
    {
        var admin = await server.AdminAsync();
        await Expect(HttpStatusCode.Created, admin.PutAsync("/dapi/Repos/apirepo", Json("{}")));
        // Creating a repository is refused with 403 for a plain user, while the administrator gets
        // 201 above.
        await Expect(HttpStatusCode.Forbidden, (await server.UserAsync("apiuser")).PutAsync("/dapi/Repos/apirepou", Json("{}")));
        await server.SeedAsync("/apirepo/", "api.txt", "api text");
        Assert.Contains("apirepo", await Expect(HttpStatusCode.OK, admin.GetAsync("/dapi/Repos")));
        Assert.Contains("api.txt", await Expect(HttpStatusCode.OK, admin.GetAsync("/dapi/Repos/List/apirepo/")));
        await Expect(HttpStatusCode.OK, admin.GetAsync("/dapi/Repos/GetInfo/apirepo/api.txt"));
        // The cut-off date is set here, then read back through two routes: the repository's
        // CutOffInfo and the separate CutOff endpoint.
        await Expect(HttpStatusCode.OK, admin.PutAsync("/dapi/Repos/CutOffInfo/apirepo/", Json("{\"cutOffDate\":\"2020-01-02T00:00:00\"}")));
        Assert.Contains("2020-01-02", await Expect(HttpStatusCode.OK, admin.GetAsync("/dapi/Repos/CutOffInfo/apirepo/")));
        Assert.Contains("2020-01-02", await Expect(HttpStatusCode.OK, admin.GetAsync("/dapi/CutOff/apirepo/")));
        await Expect(HttpStatusCode.OK, admin.DeleteAsync("/dapi/Repos/CutOffInfo/apirepo/"));
        // After the cut-off info is deleted, reading it answers 204 with no body, not 404.
        await Expect(HttpStatusCode.NoContent, admin.GetAsync("/dapi/Repos/CutOffInfo/apirepo/"));
        await Expect(HttpStatusCode.OK, admin.GetAsync("/dapi/Repos/GetLogs/apirepo/api.txt"));
        // An actionType that names no known action makes GetLogs answer 400.
        await Expect(HttpStatusCode.BadRequest, admin.GetAsync("/dapi/Repos/GetLogs/apirepo/?actionType=NoSuchAction"));
        // A repository created with a template folder starts with that folder's contents, which is
        // why api.txt shows up in apirepo2's listing.
        await Expect(HttpStatusCode.Created, admin.PutAsync("/dapi/Repos/apirepo2", Json("{\"templateFolder\":\"/apirepo/\"}")));
        Assert.Contains("api.txt", await Expect(HttpStatusCode.OK, admin.GetAsync("/dapi/Repos/List/apirepo2/")));
        // A repository that still holds a file cannot be deleted and answers 409. The loop below
        // therefore deletes the file at its plain path first, then the repository.
        await Expect(HttpStatusCode.Conflict, admin.DeleteAsync("/dapi/Repos/apirepo"));
        foreach (var repo in new[] { "apirepo", "apirepo2" })
        {
            await Expect(HttpStatusCode.NoContent, admin.DeleteAsync($"/{repo}/api.txt"));
            await Expect(HttpStatusCode.NoContent, admin.DeleteAsync("/dapi/Repos/" + repo));
        }
        Assert.DoesNotContain("apirepo", await Expect(HttpStatusCode.OK, admin.GetAsync("/dapi/Repos")));
    }

    [Fact]
    public async Task ACL_is_read_and_a_principal_replaced()
    {
        await server.CreateRepoAsync("apiacl");
        var admin = await server.AdminAsync();
        var user = await server.UserAsync("apiacluser");
        var ace = new AccessControlElement { PrincipalName = "/users/apiacluser", Privileges = new List<Privilege> { Privileges.Read } };
        // The ACL is written straight through the service as the administrator, not over HTTP, so
        // only the read side of the API is under test here.
        await server.Services.WriteAccessControlList.RunAsync(ServerFixture.Admin, ResourcePath.Create("/apiacl/"), new[] { ace });
        Assert.Contains("/users/apiacluser", await Expect(HttpStatusCode.OK, admin.GetAsync("/dapi/ACL/Get/apiacl/")));
        Assert.Contains(Privileges.Read.Value, await Expect(HttpStatusCode.OK, user.GetAsync("/dapi/ACL/GetCurrentUserPrivileges/apiacl/")));
        // A user name with no ACL entry and no roles gets an empty privilege list, not an error.
        Assert.Equal("[]", await Expect(HttpStatusCode.OK, admin.PostAsync("/dapi/ACL/GetUserPrivileges/apiacl/", Json("{\"userName\":\"bob\",\"roles\":[]}"))));
        // Only an administrator may ask for another user's privileges; a plain user gets 403.
        await Expect(HttpStatusCode.Forbidden, user.PostAsync("/dapi/ACL/GetUserPrivileges/apiacl/", Json("{\"userName\":\"bob\",\"roles\":[]}")));
        await Expect(HttpStatusCode.OK, admin.PostAsync("/dapi/ACL/ReplaceACEPrincipal/apiacl/", Json("{\"oldPrincipalName\":\"/users/apiacluser\",\"newPrincipalName\":\"/users/apiacluser2\"}")));
        Assert.Contains("/users/apiacluser2", await Expect(HttpStatusCode.OK, admin.GetAsync("/dapi/ACL/Get/apiacl/")));
        // A request body without the old and new principal names is refused with 400.
        await Expect(HttpStatusCode.BadRequest, admin.PostAsync("/dapi/ACL/ReplaceACEPrincipal/apiacl/", Json("{}")));
    }
}
