/*
 * Unit tests that use library types directly, without the running server. They check that
 * ActionQueue delivers an action only to queues whose service subscribed to it, that
 * StringOperations decryption needs the encryption key, and that RuleHelper.IsValidFileName
 * explains each rejection.
 */
using System.Security.Cryptography;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.HelperLibrary;
using Obroren.Types;
using Xunit;

namespace Obroren.Tests;

public class CoreTests
{
    [Fact]
    public void ActionQueueDeliversAnActionOnlyToTheServicesSubscribedToIt()
    {
        var queue = new ActionQueue();
        queue.CreateServiceQue("indexing", new HashSet<UserAction> { UserAction.ResourceCreated, UserAction.ResourceModified });
        queue.CreateServiceQue("preview", new HashSet<UserAction> { UserAction.AddNewContent });
        var created = new ResourceInfo(new EntryPath("/repo/a.txt"));

        queue.Enqueue(UserAction.ResourceCreated, created);
        // ResourceMoved is in neither subscription set, so it is dropped, and "indexing" ends up
        // holding exactly the one created resource.
        queue.Enqueue(UserAction.ResourceMoved, new ResourceInfo(new EntryPath("/repo/b.txt")));

        Assert.Equal(0, queue.QueueCount("preview"));
        Assert.Null(queue.Dequeue("preview"));
        Assert.Equal(1, queue.QueueCount("indexing"));
        Assert.Same(created, queue.Dequeue("indexing"));
        // Dequeue on an empty or unfed queue returns null rather than throwing.
        Assert.Null(queue.Dequeue("indexing"));
    }

    [Fact]
    public void EncryptedTextComesBackOnlyWithTheSameKey()
    {
        var cipher = StringOperations.Encrypt("ALICE", "pässwörd 1");

        Assert.NotEqual("pässwörd 1", cipher);
        Assert.Equal("pässwörd 1", StringOperations.Decrypt("ALICE", cipher));
        Assert.ThrowsAny<CryptographicException>(() => StringOperations.Decrypt("BOB", cipher));
    }

    [Theory]
    [InlineData("")]
    [InlineData("   ")]
    [InlineData("dir/name.txt")]
    [InlineData("a\0b")]
    public void IsValidFileNameRejectsEmptyNamesAndPathCharacters(string name)
    {
        // Each case must fail and give a non-empty reason: empty, whitespace only, a slash, and an
        // embedded NUL character.
        Assert.False(RuleHelper.IsValidFileName(name, out var reason));
        Assert.False(string.IsNullOrEmpty(reason));
    }

    [Fact]
    public void IsValidFileNameAcceptsAPlainName()
    {
        Assert.True(RuleHelper.IsValidFileName("Report 2024.pdf", out var reason));
        // On success the reason comes back as the empty string, not null.
        Assert.Equal(string.Empty, reason);
    }
}
