/*
 * Drives user, role and sign-in handling through the HTTP API of the shared server, and through
 * second instances from Other where a test needs other authentication settings. It covers the
 * administrator reset code, cookie and cross-origin bearer sign-in, user claims, and role
 * membership with refusals. It also covers the Digest and Basic challenges on WebDAV requests, the
 * reset-code mail over a local SMTP server, and sign-in against a directory file under the Ntlm
 * authority.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using netDumbster.smtp;
using Xunit;

namespace Obroren.Tests;

/// <summary>
/// Runs on the shared server, so users and roles made here remain for the other tests.
/// </summary>
[Collection("Server")]
public class PrincipalTests(ServerFixture server)
{
    /// <summary>
    /// Wraps a JSON string as a UTF-8 request body with the application/json media type.
    /// </summary>
    static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");
    /// <summary>
    /// Lower-case hex MD5 of the UTF-8 bytes, the form Digest authentication values take.
    /// </summary>
    static string Md5(string s) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s)));

    [Fact]
    public async Task Admin_password_set_by_reset_code_signs_in_with_cookie_and_adds_user_with_claims()
    {
        var client = server.CreateClient();
        // Uses the fixture's reset code and password constants, the same ones AdminAsync sends.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"/dapi/users/SetPasswordUsingResetCode/administrator?resetCode={ServerFixture.ResetCode}&newPassword={ServerFixture.AdminPassword}")).StatusCode);
        // A wrong password is refused with Unauthorized before the right one is tried.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/dapi/users/SignIn/administrator?password=wrong")).StatusCode);
        var signIn = await client.GetAsync($"/dapi/users/SignIn/administrator?password={ServerFixture.AdminPassword}");
        Assert.Equal(HttpStatusCode.OK, signIn.StatusCode);
        // The successful sign-in sets the authentication cookie, which this client keeps for the
        // calls below.
        Assert.Contains(signIn.Headers.GetValues("Set-Cookie"), c => c.StartsWith("Obroren.Authentication="));
        // The body is the token itself: a client without the cookie signs in with it, also from another origin.
        var bearer = new HttpRequestMessage(HttpMethod.Get, "/dapi/users/List") { Headers = { { "Origin", "http://other.example" } } };
        // The body is a JSON string, so it is deserialized to drop the quotes before being used as
        // the bearer token.
        bearer.Headers.Authorization = new AuthenticationHeaderValue("Bearer", JsonSerializer.Deserialize<string>(await signIn.Content.ReadAsStringAsync()));
        // A fresh client has no cookie, so only the header authenticates; the reply must echo the
        // request's Origin in Access-Control-Allow-Origin.
        var listed = await server.CreateClient().SendAsync(bearer);
        Assert.Equal(HttpStatusCode.OK, listed.StatusCode);
        Assert.Equal("http://other.example", listed.Headers.GetValues("Access-Control-Allow-Origin").Single());

        // Adding returns Created; the Claims call then changes the given name and adds a surname,
        // and Info must show both.
        Assert.Equal(HttpStatusCode.Created, (await client.PutAsync("/dapi/users/Add/prn_alice", Json("{\"givenname\":\"Alice\"}"))).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsync("/dapi/users/Claims/prn_alice", Json("{\"givenname\":\"Alicia\",\"surname\":\"Smith\"}"))).StatusCode);
        var info = await client.GetStringAsync("/dapi/users/Info/prn_alice");
        Assert.Contains("Alicia", info);
        Assert.Contains("Smith", info);
        // An empty given name is accepted with OK as well.
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsync("/dapi/users/Claims/prn_alice", Json("{\"givenname\":\"\",\"surname\":\"Smith\"}"))).StatusCode);
        Assert.Contains("prn_alice", await client.GetStringAsync("/dapi/users/List"));
    }

    [Fact]
    public async Task Admin_adds_role_and_members_others_are_refused()
    {
        var admin = await server.AdminAsync();
        // UserAsync has the administrator create this user and then signs it in on its own client.
        var user = await server.UserAsync("prn_member");
        Assert.Equal(HttpStatusCode.Created, (await admin.PutAsync("/dapi/roles/Add/prn_editors", Json("{}"))).StatusCode);
        // Membership is added and removed with GET requests carrying the user name as a query
        // parameter; the member list must reflect each change.
        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/dapi/roles/AddMember/prn_editors?userName=prn_member")).StatusCode);
        Assert.Contains("prn_member", await admin.GetStringAsync("/dapi/roles/Members/prn_editors"));
        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/dapi/roles/RemoveMember/prn_editors?userName=prn_member")).StatusCode);
        Assert.DoesNotContain("prn_member", await admin.GetStringAsync("/dapi/roles/Members/prn_editors"));
        // An unknown role gives NotFound with the message as a JSON string body.
        var missing = await admin.GetAsync("/dapi/roles/Members/prn_none");
        Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
        Assert.Equal("\"Role cannot be found in the principal store.\"", await missing.Content.ReadAsStringAsync());

        // The ordinary user is Forbidden to add a role, while a client that never signed in gets
        // Unauthorized.
        Assert.Equal(HttpStatusCode.Forbidden, (await user.PutAsync("/dapi/roles/Add/prn_other", Json("{}"))).StatusCode);
        var anonymous = await server.CreateClient().PutAsync("/dapi/users/Add/prn_anon", Json("{}"));
        Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
        // The main instance challenges with the Digest scheme.
        Assert.Equal("Digest", anonymous.Headers.WwwAuthenticate.First().Scheme);
    }

    [Fact]
    public async Task WebDAV_request_is_challenged_and_Digest_sign_in_accepts_right_password_and_refuses_wrong_one()
    {
        await server.CreateRepoAsync("prndav");
        // Client nonce and nonce count are fixed; realm and nonce come from the server's
        // challenge.
        const string uri = "/prndav/", cnonce = "0a4f113b", nc = "00000001";
        // Each attempt uses a fresh client: an unauthenticated PROPFIND draws a 401 whose
        // challenge supplies realm and nonce, and a second PROPFIND sends the computed response.
        async Task<HttpStatusCode> TryAsync(string password)
        {
            var client = server.CreateClient();
            var refused = await client.SendAsync(new HttpRequestMessage(new HttpMethod("PROPFIND"), uri));
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
            var challenge = refused.Headers.WwwAuthenticate.First();
            var realm = Regex.Match(challenge.Parameter!, "realm=\"([^\"]*)\"").Groups[1].Value;
            var nonce = Regex.Match(challenge.Parameter!, "nonce=\"([^\"]*)\"").Groups[1].Value;
            // With qop=auth the response is MD5(HA1:nonce:nc:cnonce:auth:HA2), where HA1 =
            // MD5(user:realm:password) and HA2 = MD5(method:uri).
            var response = Md5($"{Md5($"administrator:{realm}:{password}")}:{nonce}:{nc}:{cnonce}:auth:{Md5("PROPFIND:" + uri)}");
            var request = new HttpRequestMessage(new HttpMethod("PROPFIND"), uri);
            request.Headers.Authorization = new AuthenticationHeaderValue("Digest",
                $"username=\"administrator\", realm=\"{realm}\", nonce=\"{nonce}\", uri=\"{uri}\", qop=auth, nc={nc}, cnonce=\"{cnonce}\", response=\"{response}\"");
            return (await client.SendAsync(request)).StatusCode;
        }
        // 207 Multi-Status is the PROPFIND success code; the wrong password draws 401 again.
        Assert.Equal((HttpStatusCode)207, await TryAsync(ServerFixture.AdminPassword));
        Assert.Equal(HttpStatusCode.Unauthorized, await TryAsync("wrong"));
    }

    [Fact]
    public async Task WebDAV_request_is_challenged_and_Basic_sign_in_accepts_right_password_and_refuses_wrong_one()
    {
        // A second instance with Basic authentication, stopped when disposed at the end of the
        // test; Other gives it its own principal store, so AdminAsync(basic) sets the
        // administrator password there again.
        using var basic = server.Other(("PrincipalServiceConfiguration:AuthenticationType", "Basic"));
        await (await server.AdminAsync(basic)).PutAsync("/dapi/Repos/prnbasic", Json("{}"));
        var anonymous = await basic.CreateClient().SendAsync(new HttpRequestMessage(new HttpMethod("PROPFIND"), "/prnbasic/"));
        Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
        Assert.Equal("Basic", anonymous.Headers.WwwAuthenticate.First().Scheme);
        async Task<HttpStatusCode> TryAsync(string password)
        {
            var request = new HttpRequestMessage(new HttpMethod("PROPFIND"), "/prnbasic/");
            // Basic credentials are the base64 of "administrator:" plus the password, encoded as
            // UTF-8.
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("administrator:" + password)));
            return (await basic.CreateClient().SendAsync(request)).StatusCode;
        }
        Assert.Equal((HttpStatusCode)207, await TryAsync(ServerFixture.AdminPassword));
        Assert.Equal(HttpStatusCode.Unauthorized, await TryAsync("wrong"));
    }

    [Fact]
    public async Task Reset_code_mail_reaches_smtp_server_and_the_code_sets_the_password()
    {
        // Takes a free loopback port the same way as the sharing test, then starts the SMTP server
        // on it.
        var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        using var smtp = SimpleSmtpServer.Start(port);
        var admin = await server.AdminAsync();
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsync("/dapi/Settings/Obroren.Plugins.MailSender.EmailService",
            Json($"{{\"HostName\":\"127.0.0.1\",\"Port\":{port},\"FromEmailAddress\":\"obroren@localhost\"}}"))).StatusCode);
        // The new user gets an email address and a given name; the Add response is not checked.
        await admin.PutAsync("/dapi/users/Add/prn_forgot", Json("{\"emailaddress\":\"forgot@localhost\",\"givenName\":\"Fred\"}"));

        // Requesting a reset code needs no sign-in, so a fresh client sends it.
        Assert.Equal(HttpStatusCode.OK, (await server.CreateClient().GetAsync("/dapi/users/SendResetCode/prn_forgot")).StatusCode);
        var mail = Assert.Single(smtp.ReceivedEmail);
        Assert.Equal("forgot@localhost", mail.ToAddresses.Single().Address);
        // The body lists claims as "name:value"; the regex takes the word characters after
        // "ResetCode:" and any whitespace.
        Assert.Contains("givenname:Fred", mail.MessageParts[0].BodyData);
        var code = Regex.Match(mail.MessageParts[0].BodyData, @"ResetCode:\s*(\w+)").Groups[1].Value;
        var client = server.CreateClient();
        // The mailed code must set the password, and the user must then sign in with it.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"/dapi/users/SetPasswordUsingResetCode/prn_forgot?resetCode={code}&newPassword=NewPw1")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/dapi/users/SignIn/prn_forgot?password=NewPw1")).StatusCode);
    }

    [Fact]
    public async Task Ntlm_stores_sign_in_and_list_users_and_groups_of_the_directory_stand_in()
    {
        // Writes a directory of two users, with passwords and groups, to the fixture's temp
        // folder, creating that folder first in case nothing has made it yet.
        var file = Path.Combine(server.Path("temp"), "prn_directory.json");
        Directory.CreateDirectory(server.Path("temp"));
        File.WriteAllText(file, """
            { "Domain": "", "Users": [
              { "SamAccountName": "ntboss", "Password": "BossPw1", "GivenName": "Boss", "Groups": [ "administrators" ] },
              { "SamAccountName": "ntclerk", "Password": "ClerkPw1", "Groups": [ "clerks" ] } ] }
            """);
        // An instance with the Ntlm authority and Basic challenges that reads its users from the
        // file above; sign-in checks the file's passwords.
        using var ntlm = server.Other(("PrincipalServiceConfiguration:AuthenticationAuthority", "Ntlm"), ("PrincipalServiceConfiguration:AuthenticationType", "Basic"),
            ("PrincipalServiceConfiguration:NtlmPrincipalServiceOptions:StandInDirectoryFile", file));
        var client = ntlm.CreateClient();
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/dapi/users/SignIn/ntboss?password=wrong")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/dapi/users/SignIn/ntboss?password=BossPw1")).StatusCode);
        // The detailed user list includes given names, and the role list must show the groups
        // named in the file.
        var users = await client.GetStringAsync("/dapi/users/DetailedList");
        Assert.Contains("ntclerk", users);
        Assert.Contains("Boss", users);
        var roles = await client.GetStringAsync("/dapi/roles/List");
        Assert.Contains("clerks", roles);
        Assert.Contains("administrators", roles);
    }
}
