/*
 * Exercises the program's document operations directly through the IDCServices instance from the
 * shared server fixture, acting as the fixture's administrator unless a test builds another user.
 * Each test first gets its own folder under the "datarepo" repository, which is created on first
 * use. It then seeds a document there through the fixture and drives one sequence of operations:
 * copy, move and delete; lock and unlock; check-out and check-in; restore from trash; access
 * control; metadata; or cut-off dates. Refusals are checked by catching the thrown exception and
 * comparing its HTTP status and application error code.
 */
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using Xunit;

namespace Obroren.Tests;

/// <summary>Obroren.Library LibraryService operations, run through the running program's IDCServices.</summary>
[Collection("Server")]
public class OperationsTests(ServerFixture server)
{
    /// <summary>
    /// Passed as the acting user to every operation except the one the ACL test runs as its own
    /// user; it has the administrators role.
    /// </summary>
    static readonly IUserInfo Admin = ServerFixture.Admin;
    /// <summary>
    /// Resolved on each access from the fixture's running program, so every test here works on the
    /// same services and the same data folders.
    /// </summary>
    IDCServices Ops => server.Services;

    /// <summary>
    /// Creates the repository through the HTTP API only when its root does not exist yet; tests
    /// share one server, so later calls find it and skip creation.
    /// </summary>
    async Task<ContainerPath> RepoAsync(string repo)
    {
        // Container paths carry slashes on both ends, so "datarepo" becomes "/datarepo/".
        var root = new ContainerPath($"/{repo}/");
        if (!await Ops.ResourceExistsOperation.RunAsync(Admin, root)) await server.CreateRepoAsync(repo);
        return root;
    }

    /// <summary>
    /// Creates the named collection in "datarepo" and rewraps its returned path as a ContainerPath;
    /// each test passes a different name, so their documents do not collide in the shared
    /// repository.
    /// </summary>
    async Task<ContainerPath> FolderAsync(string name) =>
        new((await Ops.CreateCollectionOperation.RunAsync(Admin, await RepoAsync("datarepo"), name)).Path.Value);

    /// <summary>
    /// Requires the action to throw ObrorenException, and any other outcome fails the test; status
    /// and error code come back as a tuple so one Assert.Equal compares both.
    /// </summary>
    static async Task<(HttpStatusCode, AppErrorCode)> RefusedAsync(Func<Task> action)
    {
        var ex = await Assert.ThrowsAsync<ObrorenException>(action);
        return (ex.HttpStatusCode, ex.AppErrorCode);
    }

    /// <summary>
    /// Reads the document's bytes with an empty option dictionary and decodes them as UTF-8, so
    /// content seeded as "hello" reads back as "hello".
    /// </summary>
    async Task<string> ContentAsync(EntryPath path) =>
        Encoding.UTF8.GetString(await Ops.GetContentOperation.GetContentAsync(Admin, path, new Dictionary<string, string>()));

    [Fact]
    public async Task Create_put_get_copy_move_delete()
    {
        var folder = await FolderAsync("basic");
        // ValueOrThrow unwraps the lookup result; the new folder must report itself as a
        // collection.
        Assert.True((await Ops.GetResourceOperation.RunAsync(Admin, folder)).ValueOrThrow().IsCollection);
        var sub = new ContainerPath((await Ops.CreateCollectionOperation.RunAsync(Admin, folder, "sub")).Path.Value);
        var doc = new EntryPath((await server.SeedAsync(folder.Value, "a.txt", "hello")).Path.Value);
        Assert.Equal("hello", await ContentAsync(doc));

        // The copy goes into the subfolder under a new name and must carry the same content, while
        // the source stays in place for the move below.
        var copy = await Ops.CopyOperation.RunAsync(Admin, doc, sub, "b.txt", new CopyOptions(), server.Path("temp"));
        Assert.Equal("hello", await ContentAsync(new EntryPath(copy.Path.Value)));

        // After the move the source path must be gone and the returned path must exist.
        var moved = await Ops.MoveOperation.RunAsync(Admin, doc, sub, "c.txt", false, server.Path("temp"));
        Assert.False(await Ops.ResourceExistsOperation.RunAsync(Admin, doc));
        Assert.True(await Ops.ResourceExistsOperation.RunAsync(Admin, moved));

        // CancellationToken.None lets the delete run to completion.
        await Ops.DeleteOperation.RunAsync(Admin, moved, CancellationToken.None);
        Assert.False(await Ops.ResourceExistsOperation.RunAsync(Admin, moved));
    }

    [Fact]
    public async Task Unlock_refuses_a_wrong_token_and_releases_with_the_right_one()
    {
        var doc = new EntryPath((await server.SeedAsync((await FolderAsync("lock")).Value, "l.txt", "x")).Path.Value);
        // Locks only the document itself (depth zero); the returned lock info carries the token
        // that the second unlock call needs.
        var lockInfo = await Ops.LockOperation.RunAsync(Admin, doc, "admin", false, 60, LockDepth.Zero, CancellationToken.None);
        // A token that does not match the held lock is refused with PreconditionFailed and
        // LockTokenNotMatched, and the lock stays, since the right token still releases it next.
        Assert.Equal((HttpStatusCode.PreconditionFailed, AppErrorCode.LockTokenNotMatched),
            await RefusedAsync(() => Ops.UnlockOperation.RunAsync(Admin, doc, "opaquelocktoken:wrong", CancellationToken.None)));
        await Ops.UnlockOperation.RunAsync(Admin, doc, lockInfo.Locktoken, CancellationToken.None);
        // Once released, no lock info is returned for the document.
        Assert.Null(await Ops.GetLockInfoOperation.RunAsync(Admin, doc));
    }

    [Fact]
    public async Task CheckOut_PutVersion_CheckIn_adds_a_version()
    {
        var doc = new EntryPath((await server.SeedAsync((await FolderAsync("versions")).Value, "v.txt", "one")).Path.Value);
        // The count is read first because seeding may already record versions; only one more is
        // expected after check-in.
        var before = (await Ops.GetVersionsOperation.RunAsync(Admin, doc)).Count;
        // Check-out, put and check-in run in this order; check-in must add exactly one version,
        // release the check-out lock and make "two" the current content.
        await Ops.CheckOutOperation.RunAsync(Admin, doc, CancellationToken.None);
        await Ops.PutVersionOperation.RunAsync(Admin, doc, "second", Encoding.UTF8.GetBytes("two"));
        await Ops.CheckInOperation.RunAsync(Admin, doc, CancellationToken.None);
        Assert.Equal(before + 1, (await Ops.GetVersionsOperation.RunAsync(Admin, doc)).Count);
        Assert.Null(await Ops.GetLockInfoOperation.RunAsync(Admin, doc));
        Assert.Equal("two", await ContentAsync(doc));
    }

    [Fact]
    public async Task Restore_moves_a_trashed_item_back_and_refuses_paths_outside_trash()
    {
        var folder = await FolderAsync("restore");
        var doc = new EntryPath((await server.SeedAsync(folder.Value, "r.txt", "keep")).Path.Value);
        // What a delete-to-trash would leave: the item in /trash/<user>/ marked with its origin.
        var storage = ((WebApplicationFactory<Program>)server).Services.GetRequiredService<IStorageService>();
        // The per-user trash folder is named after the administrator account and is created only
        // if missing, since the shared server may already have it.
        var userTrash = new ContainerPath("/trash/").AppendCollectionName("administrator");
        if (!await storage.IsCollectionExistsAsync(userTrash)) await storage.CreateCollectionAsync(userTrash);
        // The document is moved into trash under a ".x1.trash" name, and a "trash" property set
        // then records its folder and name, which the restore below must bring it back to.
        await storage.MoveAsync(doc, userTrash, "r.txt.x1.trash", server.Path("temp"));
        var trashed = userTrash.AppendEntryName("r.txt.x1.trash");
        await storage.SetPropertyKeyValueCollectionAsync(trashed, "trash",
            new Dictionary<string, object> { ["OriginalPath"] = folder.Value, ["OriginalName"] = "r.txt" });

        // Restoring a path outside trash, here the document's old and now empty path, is refused
        // with PreconditionFailed and ActionCantPerform.
        Assert.Equal((HttpStatusCode.PreconditionFailed, AppErrorCode.ActionCantPerform), await RefusedAsync(() => Ops.RestoreOperation.RunAsync(Admin, doc, server.Path("temp"))));
        var restored = await Ops.RestoreOperation.RunAsync(Admin, trashed, server.Path("temp"));
        // The restored path must equal the original one, that is the OriginalPath folder plus
        // OriginalName, and the content must survive the round trip.
        Assert.Equal(doc.Value, restored.Path.Value);
        Assert.Equal("keep", await ContentAsync(doc));
    }

    [Fact]
    public async Task Acl_granting_only_read_refuses_creating_a_folder()
    {
        var folder = await FolderAsync("acl");
        // A single entry granting only Read to one user principal on the folder;
        // WriteAccessControlList receives it as a one-element list.
        var ace = new AccessControlElement { PrincipalName = PrincipalName.CreateUserPrincipal("dataacluser"), ResourcePath = folder };
        ace.AddPrivilege(Privileges.Read);
        await Ops.WriteAccessControlList.RunAsync(Admin, folder, new[] { ace });
        // Built in memory with no roles, so only its name ties it to the entry above.
        var user = new UserInfo("dataacluser", true, Array.Empty<RoleId>(), null);
        // Read is granted, yet creating a folder below must be refused with Forbidden; only the
        // status is compared here, not the error code.
        Assert.True(await Ops.ReadAccessControlList.UserHasRight(user, folder, UserAction.Read));
        Assert.Equal(HttpStatusCode.Forbidden,
            (await RefusedAsync(() => Ops.CreateCollectionOperation.RunAsync(user, folder, "not-allowed"))).Item1);
    }

    [Fact]
    public async Task Meta_set_get_remove_and_root_has_none()
    {
        // Names as PROPPATCH passes them, "meta." included.
        var doc = (await server.SeedAsync((await FolderAsync("meta")).Value, "m.txt", "x")).Path;
        // Metadata is stored as a named key-value set; reading the same name back yields "X1"
        // under "code".
        await Ops.MetaDataOperations.SetMetaAsync(Admin, doc, "meta.project", new Dictionary<string, object> { ["code"] = "X1" });
        Assert.Equal("X1", (await Ops.MetaDataOperations.GetMetaAsync(Admin, doc, "meta.project"))["code"]?.ToString());
        Assert.Contains("meta.project", (await Ops.MetaDataOperations.GetAllAsync(Admin, doc)).Keys);
        // After removal the name must be missing from the keys GetAllAsync returns.
        await Ops.MetaDataOperations.RemoveMetaAsync(Admin, doc, "meta.project");
        Assert.DoesNotContain("meta.project", (await Ops.MetaDataOperations.GetAllAsync(Admin, doc)).Keys);
        // The root "/" must give an empty dictionary, not throw.
        Assert.Empty(await Ops.MetaDataOperations.GetAllAsync(Admin, new ContainerPath("/")));
    }

    [Fact]
    public async Task CutOff_on_a_folder_is_inherited_and_refuses_lock_and_removal_below()
    {
        var folder = await FolderAsync("cutoff");
        var doc = new EntryPath((await server.SeedAsync(folder.Value, "c.txt", "x")).Path.Value);
        // A date one day in the past, so the cut-off set on the folder is already in effect.
        var date = DateTime.UtcNow.AddDays(-1);
        await Ops.CutOffOperations.SetCutOffAsync(Admin, folder, new CutOffProperty(date, "administrator", DateTime.UtcNow), CancellationToken.None);
        // The cut-off is set only on the folder, so a non-null result for the document shows it is
        // inherited.
        Assert.NotNull(await Ops.CutOffOperations.GetCutOffAsync(Admin, doc));
        // Locking a document under an applied cut-off is refused with PreconditionFailed and
        // CutoffApplied.
        Assert.Equal((HttpStatusCode.PreconditionFailed, AppErrorCode.CutoffApplied),
            await RefusedAsync(() => Ops.LockOperation.RunAsync(Admin, doc, "admin", false, 60, LockDepth.Zero, CancellationToken.None)));
        // Removing the cut-off at the document is refused with Conflict, because it comes from the
        // folder above.
        Assert.Equal((HttpStatusCode.Conflict, AppErrorCode.CutOffCannotBeRemovedAppliedFromUpperLevel),
            await RefusedAsync(() => Ops.CutOffOperations.RemoveCutOffAsync(Admin, doc, CancellationToken.None)));
    }
}
