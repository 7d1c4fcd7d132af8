/*
 * Hosts the program in memory for the "Server" test collection, pointing every data, index,
 * config, log, cache and temp location at subfolders of one temp root, which it tries to delete on
 * disposal. Before the host starts, it copies the shipped configuration and resource repository
 * from the test output folder into that root. Helpers then sign clients in over HTTP, create
 * repositories, seed documents through the operations directly, and start second instances with
 * their own folders and extra settings.
 */
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Types;
using Xunit;

namespace Obroren.Tests;

/// <summary>The running program (Obroren.Server Program) on temp folders; one instance shared by the "Server" collection.</summary>
public sealed class ServerFixture : WebApplicationFactory<Program>
{
    /// <summary>
    /// Configured below as the built-in store's administrator reset code; tests send it with
    /// AdminPassword to set the administrator password.
    /// </summary>
    public const string ResetCode = "ResetMe2024";
    public const string AdminPassword = "AdminPw1";
    /// <summary>
    /// Created once per fixture with a unique name under the system temp folder, so each run starts
    /// with empty folders.
    /// </summary>
    public string Root { get; } = Directory.CreateTempSubdirectory("obroren-").FullName;
    /// <summary>
    /// Maps a folder name to its path under Root, "temp" to Root/temp for instance; it creates
    /// nothing.
    /// </summary>
    public string Path(string name) => System.IO.Path.Combine(Root, name);
    /// <summary>
    /// Resolved from the host's service provider on each access; the first access to base.Services
    /// starts the host.
    /// </summary>
    public IDCServices Services => base.Services.GetRequiredService<IDCServices>();
    /// <summary>
    /// In-memory administrator for direct operation calls, with the built-in account's name and the
    /// administrators role.
    /// </summary>
    public static readonly IUserInfo Admin = new UserInfo("administrator", true, new[] { (RoleId)"administrators" }, null);

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // Runs while the host is built, so the copied config and resource repository are in place
        // before the program reads them.
        CopyDirectory(System.IO.Path.Combine(AppContext.BaseDirectory, "wwwroot/app_data/.obroren/config"), Path("config"));
        CopyDirectory(System.IO.Path.Combine(AppContext.BaseDirectory, "wwwroot/app_data/repos/res"), Path("repos/res"));
        // Each app setting points at Root/<dir>; the repos folder already holds the copied "res"
        // repository.
        foreach (var (key, dir) in new[] { ("DataLocation", "repos"), ("IndexLocation", "index"), ("ConfigLocation", "config"), ("LogsLocation", "logs"), ("CacheLocation", "cache"), ("TempLocation", "temp") })
            builder.UseSetting("Obroren:AppSettings:" + key, Path(dir));
        builder.UseSetting("Obroren:UpdateBaseUri", "http://127.0.0.1:9/"); // no update server: the start goes on
        // Ticket cache and principal store go under Root too, so users made in tests live only as
        // long as the fixture.
        builder.UseSetting("PrincipalServiceConfiguration:TicketCacheLocation", Path("tickets"));
        builder.UseSetting("PrincipalServiceConfiguration:BuiltInPrincipalServiceOptions:StoreLocation", Path("principals"));
        builder.UseSetting("PrincipalServiceConfiguration:BuiltInPrincipalServiceOptions:AdminPasswordResetCode", ResetCode);
    }

    /// <summary>
    /// Copies every file recursively, creating each target folder; existing files are overwritten,
    /// and an empty source copies nothing.
    /// </summary>
    static void CopyDirectory(string from, string to)
    {
        foreach (var file in Directory.EnumerateFiles(from, "*", SearchOption.AllDirectories))
        {
            var target = System.IO.Path.Combine(to, System.IO.Path.GetRelativePath(from, file));
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target)!);
            File.Copy(file, target, true);
        }
    }

    /// <summary>A second program instance (own data folders, config shared) with other settings.</summary>
    public WebApplicationFactory<Program> Other(params (string Key, string Value)[] settings) => WithWebHostBuilder(builder =>
    {
        // A new root for each call; ConfigLocation is not in the list, so the second instance
        // keeps reading this fixture's Root/config.
        var root = Directory.CreateTempSubdirectory("obroren-other-").FullName;
        foreach (var key in new[] { "WebRoot", "DataLocation", "IndexLocation", "LogsLocation", "CacheLocation", "TempLocation" })
            builder.UseSetting("Obroren:AppSettings:" + key, System.IO.Path.Combine(root, key));
        builder.UseSetting("PrincipalServiceConfiguration:TicketCacheLocation", System.IO.Path.Combine(root, "tickets"));
        builder.UseSetting("PrincipalServiceConfiguration:BuiltInPrincipalServiceOptions:StoreLocation", System.IO.Path.Combine(root, "principals"));
        // Applied last, so a caller's setting overrides one of the same key set above.
        foreach (var (key, value) in settings) builder.UseSetting(key, value);
    });

    /// <summary>A client signed in as the built-in administrator (JWT cookie), the password set once with the reset code.</summary>
    public async Task<HttpClient> AdminAsync(WebApplicationFactory<Program>? program = null)
    {
        // Null targets this fixture; the reset call's response is not checked, only sign-in must
        // return OK, and the client keeps the resulting cookie.
        var client = (program ?? this).CreateClient();
        await client.GetAsync($"/dapi/users/SetPasswordUsingResetCode/administrator?resetCode={ResetCode}&newPassword={AdminPassword}");
        var signIn = await client.GetAsync($"/dapi/users/SignIn/administrator?password={AdminPassword}");
        Assert.Equal(HttpStatusCode.OK, signIn.StatusCode);
        return client;
    }

    /// <summary>A client signed in as a new ordinary user made by the administrator.</summary>
    public async Task<HttpClient> UserAsync(string userName, string password = "UserPw1")
    {
        // The new user is added with an empty claim set and given a password by the administrator;
        // only sign-in on a separate client is checked.
        var admin = await AdminAsync();
        await admin.PutAsync($"/dapi/users/Add/{userName}", new StringContent("{}", Encoding.UTF8, "application/json"));
        await admin.GetAsync($"/dapi/users/SetPassword/{userName}?newPassword={password}");
        var client = CreateClient();
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"/dapi/users/SignIn/{userName}?password={password}")).StatusCode);
        return client;
    }

    /// <summary>Creates a repository through dapi/Repos as the administrator.</summary>
    public async Task CreateRepoAsync(string name)
    {
        var admin = await AdminAsync();
        // Only Created passes, which is why OperationsTests checks a repository's existence before
        // calling this.
        var response = await admin.PutAsync($"/dapi/Repos/{name}", new StringContent("{}", Encoding.UTF8, "application/json"));
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
    }

    /// <summary>Seeds a document behind the licence gate through the program's own operations.</summary>
    public Task<IResourceInfo> SeedAsync(string folder, string name, string content, IUserInfo? user = null)
        => Services.PutNewOperation.RunAsync(user ?? Admin, new ContainerPath(folder), Encoding.UTF8.GetBytes(content), name, true, string.Empty, string.Empty);

    /// <summary>
    /// Stops the host first, then removes Root; an IOException during deletion is ignored.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}

/// <summary>
/// Binds the "Server" name to the fixture, so the test classes marked with it share one instance
/// and xUnit does not run them in parallel.
/// </summary>
[CollectionDefinition("Server")]
public class ServerCollection : ICollectionFixture<ServerFixture> { }
