/*
 * Checks VersionNumber: parts are zero-padded to three digits, revision 999 carries into the next
 * part, parts compare numerically, and a four-digit or non-numeric part fails parsing.
 */
using Obroren.Types;
using Xunit;

namespace Obroren.Tests;

public class TypesTests
{
    [Fact]
    public void VersionNumber_parses_pads_orders_and_carries()
    {
        var v = VersionNumber.Parse("1.2.999");
        Assert.Equal("001.002.999", v.ToString());
        Assert.Equal(new VersionNumber("001.003.000"), v.IncrementRevision());
        Assert.True(VersionNumber.Parse("1.10") > VersionNumber.Parse("1.9.5"));
        Assert.False(VersionNumber.TryParse("1000.0.0", out _));
        Assert.False(VersionNumber.TryParse("a.b", out _));
    }
}
