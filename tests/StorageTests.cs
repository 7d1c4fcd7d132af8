/*
 * Drives the storage service straight from the test server's dependency-injection container rather
 * than over HTTP. The first test walks a repository through creation, listing, resource info,
 * copy, move and delete on disk under the fixture's data folder. It then builds a second
 * StorageServiceContainer over the same folder to see the repository mounted again. The second
 * test covers versions published from a workspace copy, title properties and meta records. Each
 * test uses its own repository name, so both can run against the shared Server fixture.
 */
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Common;
using Obroren.Storage.Abstractions;
using Obroren.Storage.ServiceContainer;
using Obroren.Types;
using PropertyName = Obroren.Storage.Abstractions.PropertyName;
using Xunit;

namespace Obroren.Tests;

/// <summary>The running program's storage container (Obroren.Storage.ServiceContainer) with the file-system engine (Obroren.Storage.FileSystem) loaded as a plug-in.</summary>
[Collection("Server")]
public class StorageTests(ServerFixture server)
{
    /// <summary>
    /// The fixture is cast to WebApplicationFactory&lt;Program&gt; to reach the running program's
    /// service provider; each property below resolves again on every access, so tests copy Storage
    /// into a local once.
    /// </summary>
    private IServiceProvider Provider => ((WebApplicationFactory<Program>)server).Services;
    private IStorageService Storage => Provider.GetRequiredService<IStorageService>();
    /// <summary>
    /// Passed as the temporary-folder argument of CopyAsync and MoveAsync.
    /// </summary>
    private string Temp => Provider.GetRequiredService<IStartupSettings>().TempLocation;

    /// <summary>
    /// A null version reads the current content, while VersionNumber.First reads the first stored
    /// version; the bytes are decoded as UTF-8.
    /// </summary>
    private async Task<string> ReadAsync(string path, VersionNumber? version = null)
        => Encoding.UTF8.GetString(await Storage.ReadResourceContentAsync(new EntryPath(path), version, null, null));

    [Fact]
    public async Task Repository_collection_and_documents_are_created_listed_copied_moved_and_deleted()
    {
        var storage = Storage;
        await storage.CreateCollectionAsync(new ContainerPath("/storage1/"));
        // Creating a top-level collection writes store.json in the repository's .obroren folder
        // under repos/ in the fixture's data folder.
        Assert.True(File.Exists(server.Path("repos/storage1/.obroren/store.json")));
        Assert.True(await storage.IsCollectionExistsAsync(new ContainerPath("/storage1/")));

        await storage.CreateCollectionAsync(new ContainerPath("/storage1/docs/"));
        await storage.CreateFileAsync(new EntryPath("/storage1/docs/a.txt"), Encoding.UTF8.GetBytes("hello"));
        Assert.Equal("hello", await ReadAsync("/storage1/docs/a.txt"));
        // GetSubItemsAsync returns child collections, with a trailing slash, and
        // GetSubEntriesAsync returns documents; both are compared through their Value strings.
        Assert.Equal(new[] { "/storage1/docs/" }, (await storage.GetSubItemsAsync(new ContainerPath("/storage1/"))).Select(p => p.Value));
        Assert.Equal(new[] { "/storage1/docs/a.txt" }, (await storage.GetSubEntriesAsync(new ContainerPath("/storage1/docs/"))).Select(p => p.Value));
        // Moving the file's last-write time on disk to a far later year shows that
        // GetResourceInfoAsync takes the write date from the file, while the creation date stays
        // apart from it.
        File.SetLastWriteTimeUtc(server.Path("repos/storage1/docs/a.txt"), new DateTime(2099, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        var info = (await storage.GetResourceInfoAsync(new EntryPath("/storage1/docs/a.txt"))).ValueOrThrow();
        // 5 is the byte length of "hello" in UTF-8.
        Assert.Equal((5L, "/storage1/docs/a.txt", 2099), (info.ContentLength, info.Path.Value, info.LastWriteDate.Year));
        Assert.NotEqual(2099, info.CreationDate.Year);

        // The target container and the new name are given separately; the source a.txt stays in
        // place.
        await storage.CopyAsync(new EntryPath("/storage1/docs/a.txt"), new ContainerPath("/storage1/"), "b.txt", new CopyOptions(), Temp);
        Assert.Equal("hello", await ReadAsync("/storage1/b.txt"));
        await storage.MoveAsync(new EntryPath("/storage1/b.txt"), new ContainerPath("/storage1/docs/"), "c.txt", Temp);
        Assert.False(await storage.IsEntryExistsAsync(new EntryPath("/storage1/b.txt")));
        Assert.Equal("hello", await ReadAsync("/storage1/docs/c.txt"));

        await storage.DeleteFileAsync(new EntryPath("/storage1/docs/c.txt"));
        Assert.False(await storage.IsEntryExistsAsync(new EntryPath("/storage1/docs/c.txt")));
        // docs/ still holds a.txt when it is deleted with the flag set to true.
        await storage.DeleteCollectionAsync(new ContainerPath("/storage1/docs/"), true);
        Assert.False(await storage.IsCollectionExistsAsync(new ContainerPath("/storage1/docs/")));

        // The root holds no properties: a write there fails instead of reporting success.
        await Assert.ThrowsAsync<ObrorenException>(() => storage.SetPropertyValueAsync(new ContainerPath("/"), PropertyName.Title, "x"));
        // A new container over the same data folder mounts the repository again, with the workspace and cut-off features.
        IStorageService reloaded = ActivatorUtilities.CreateInstance<StorageServiceContainer>(Provider);
        Assert.True(await reloaded.IsCollectionExistsAsync(new ContainerPath("/storage1/")));
        // Version control is checked as well.
        Assert.All(new[] { RepositoryFeature.Workspace, RepositoryFeature.CutOffPropertySet, RepositoryFeature.VersionControl },
            f => Assert.True(reloaded.IsRepositorySupport(new ContainerPath("/storage1/"), f)));
    }

    [Fact]
    public async Task Versions_properties_and_meta_are_stored_and_read_back()
    {
        var storage = Storage;
        await storage.CreateCollectionAsync(new ContainerPath("/storage2/"));
        var doc = new EntryPath("/storage2/a.txt");
        await storage.CreateFileAsync(doc, Encoding.UTF8.GetBytes("first"));

        await storage.WriteWorkspaceCopyAsync(doc, Encoding.UTF8.GetBytes("second"));
        // The version list then holds First and First with its revision incremented, so publishing
        // with VersionNumber.Empty adds one revision after the version CreateFileAsync made.
        await storage.PublishWorkspaceCopyAsync(doc, VersionNumber.Empty, "tester", "two", string.Empty, true);
        var versions = await storage.GetAllVersionsAsync(doc);
        Assert.Equal(new[] { VersionNumber.First, VersionNumber.First.IncrementRevision() }, versions.Keys);
        // Values[1] is the published revision, and its creator name comes from the publish call.
        Assert.Equal("tester", versions.Values[1].CreatorDisplayName);
        Assert.Equal("second", await ReadAsync(doc.Value));
        // Passing VersionNumber.First still returns the original text after publishing.
        Assert.Equal("first", await ReadAsync(doc.Value, VersionNumber.First));

        await storage.SetPropertyValueAsync(doc, PropertyName.Title, "The title");
        Assert.Equal("The title", await storage.GetPropertyValueAsync(doc, PropertyName.Title));
        await storage.RemovePropertyAsync(doc, PropertyName.Title);
        // A removed title reads back as an empty string.
        Assert.Equal(string.Empty, await storage.GetPropertyValueAsync(doc, PropertyName.Title));

        // Meta is written under the key "meta.tags" but GetMetaAsync reads it as "tags";
        // GetAllMetaAsync returns keys with the "meta." prefix.
        await storage.SetMetaAsync(doc, "meta.tags", new Dictionary<string, object> { { "color", "red" } });
        Assert.Equal("red", (await storage.GetMetaAsync(doc, "tags"))["color"]);
        Assert.Equal("red", (await storage.GetAllMetaAsync(doc))["meta.tags"]["color"]);
    }
}
