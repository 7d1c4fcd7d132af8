using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Storage.Abstractions;
using Obroren.Storage.ServiceContainer;
using Obroren.Types;
using PropertyName = Obroren.Storage.Abstractions.PropertyName;
using Xunit;

namespace Obroren.Tests;

/// <summary>
/// The storage container as 002 registers it (singleton over IStartupSettings, IMemoryCache, ILogger), with the
/// file-system engine loaded as a plug-in from the default PlugInsLocation below the test's output folder.
/// </summary>
public class StorageTests : IDisposable
{
    private class Settings : IStartupSettings
    {
        public string WebRoot { get; set; } = string.Empty;
        public string DataLocation { get; set; } = string.Empty;
        public string IndexLocation { get; set; } = string.Empty;
        public string ConfigLocation { get; set; } = string.Empty;
        public string LogsLocation { get; set; } = string.Empty;
        public string PlugInsLocation { get; set; } = Path.Combine(AppContext.BaseDirectory, "wwwroot", "app_data", ".obroren", "plugins");
        public string CacheLocation { get; set; } = string.Empty;
        public string TempLocation { get; set; } = string.Empty;
        public IAuthorizationSettings AuthorizationSettings { get; set; } = null!;
    }

    private readonly string _root = Path.Combine(Path.GetTempPath(), "obroren-storage-" + Guid.NewGuid().ToString("N"));
    private readonly Settings _settings = new();

    public StorageTests()
    {
        _settings.DataLocation = Directory.CreateDirectory(Path.Combine(_root, "repos")).FullName;
        _settings.TempLocation = Directory.CreateDirectory(Path.Combine(_root, "temp")).FullName;
    }

    public void Dispose() => Directory.Delete(_root, true);

    private IStorageService Build() => new ServiceCollection()
        .AddLogging()
        .AddMemoryCache()
        .AddSingleton<IStartupSettings>(_settings)
        .AddSingleton<IStorageService, StorageServiceContainer>()
        .BuildServiceProvider()
        .GetRequiredService<IStorageService>();

    private static async Task<string> ReadAsync(IStorageService storage, string path, VersionNumber? version = null)
        => Encoding.UTF8.GetString(await storage.ReadResourceContentAsync(new EntryPath(path), version, null, null));

    [Fact]
    public async Task Repository_collection_and_documents_are_created_listed_copied_moved_and_deleted()
    {
        var storage = Build();
        await storage.CreateCollectionAsync(new ContainerPath("/repo1/"));
        Assert.True(File.Exists(Path.Combine(_settings.DataLocation, "repo1", ".obroren", "store.json")));
        Assert.True(await storage.IsCollectionExistsAsync(new ContainerPath("/repo1/")));

        await storage.CreateCollectionAsync(new ContainerPath("/repo1/docs/"));
        await storage.CreateFileAsync(new EntryPath("/repo1/docs/a.txt"), Encoding.UTF8.GetBytes("hello"));
        Assert.Equal("hello", await ReadAsync(storage, "/repo1/docs/a.txt"));
        Assert.Equal(new[] { "/repo1/docs/" }, (await storage.GetSubItemsAsync(new ContainerPath("/repo1/"))).Select(p => p.Value));
        Assert.Equal(new[] { "/repo1/docs/a.txt" }, (await storage.GetSubEntriesAsync(new ContainerPath("/repo1/docs/"))).Select(p => p.Value));
        var info = (await storage.GetResourceInfoAsync(new EntryPath("/repo1/docs/a.txt"))).ValueOrThrow();
        Assert.Equal(5, info.ContentLength);
        Assert.Equal("/repo1/docs/a.txt", info.Path.Value);

        await storage.CopyAsync(new EntryPath("/repo1/docs/a.txt"), new ContainerPath("/repo1/"), "b.txt", new CopyOptions(), _settings.TempLocation);
        Assert.Equal("hello", await ReadAsync(storage, "/repo1/b.txt"));
        await storage.MoveAsync(new EntryPath("/repo1/b.txt"), new ContainerPath("/repo1/docs/"), "c.txt", _settings.TempLocation);
        Assert.False(await storage.IsEntryExistsAsync(new EntryPath("/repo1/b.txt")));
        Assert.Equal("hello", await ReadAsync(storage, "/repo1/docs/c.txt"));

        await storage.DeleteFileAsync(new EntryPath("/repo1/docs/c.txt"));
        Assert.False(await storage.IsEntryExistsAsync(new EntryPath("/repo1/docs/c.txt")));
        await storage.DeleteCollectionAsync(new ContainerPath("/repo1/docs/"), true);
        Assert.False(await storage.IsCollectionExistsAsync(new ContainerPath("/repo1/docs/")));

        // A new container over the same data folder mounts the repository again.
        Assert.True(await Build().IsCollectionExistsAsync(new ContainerPath("/repo1/")));
    }

    [Fact]
    public async Task Versions_properties_meta_and_lock_are_stored_and_read_back()
    {
        var storage = Build();
        await storage.CreateCollectionAsync(new ContainerPath("/repo2/"));
        var doc = new EntryPath("/repo2/a.txt");
        await storage.CreateFileAsync(doc, Encoding.UTF8.GetBytes("first"));

        await storage.WriteWorkspaceCopyAsync(doc, Encoding.UTF8.GetBytes("second"));
        await storage.PublishWorkspaceCopyAsync(doc, VersionNumber.Empty, "tester", "two", string.Empty, true);
        var versions = await storage.GetAllVersionsAsync(doc);
        Assert.Equal(new[] { VersionNumber.First, VersionNumber.First.IncrementRevision() }, versions.Keys);
        Assert.Equal("tester", versions.Values[1].CreatorDisplayName);
        Assert.Equal("second", await ReadAsync(storage, doc.Value));
        Assert.Equal("first", await ReadAsync(storage, doc.Value, VersionNumber.First));

        await storage.SetPropertyValueAsync(doc, PropertyName.Title, "The title");
        Assert.Equal("The title", await storage.GetPropertyValueAsync(doc, PropertyName.Title));
        await storage.SetPropertyValueAsync(doc, PropertyName.Lock, "{\"LockToken\":\"t1\"}");
        Assert.Equal("{\"LockToken\":\"t1\"}", await storage.GetPropertyValueAsync(doc, PropertyName.Lock));
        await storage.RemovePropertyAsync(doc, PropertyName.Lock);
        Assert.Equal(string.Empty, await storage.GetPropertyValueAsync(doc, PropertyName.Lock));

        await storage.SetMetaAsync(doc, "meta.tags", new Dictionary<string, object> { { "color", "red" } });
        Assert.Equal("red", (await storage.GetMetaAsync(doc, "tags"))["color"]);
        Assert.Equal("red", (await storage.GetAllMetaAsync(doc))["meta.tags"]["color"]);
    }
}
