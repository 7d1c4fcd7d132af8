using System.Net;
using System.Text.Json;
using System.Xml.Linq;
using Obroren.Common;
using Obroren.DAV;
using Obroren.Functional;
using Obroren.WebDAV.Abstractions;
using Obroren.WebDAV.Base;
using Obroren.WebDAV.ResponseWriters;
using Obroren.WebDAV.Serilizaition;
using Xunit;

namespace Obroren.Tests;

public class WebDavTests
{
    private sealed class AllPropRequest : IPropFindRequest
    {
        public EnumContentType ContentType => EnumContentType.XML;
        public EnumAcceptType AcceptType { get; init; }
        public string VirtualDirectory => "/dav";
        public IDavResourcePath ResourcePath { get; set; } = new DavCollectionPath("/docs/");
        public DepthType Depth => DepthType.ResourceChildren;
        public PropertyRqType PropertyRequestType => PropertyRqType.AllProperties;
        public IList<string> PropertyNameList => new List<string>();
        public bool IsPropRequested(string localName, bool needSpesific) => !needSpesific;
    }

    // PROPFIND Depth 1 on /docs/: the collection, a document and a sub-collection, as the handlers write it.
    private static async Task<string> WriteMultiStatusAsync(EnumAcceptType acceptType)
    {
        var date = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);
        var folder = new ResourceSerilizationModel(DavResourceInfo.Collection("1", new DavCollectionPath("/docs/"), date, false, false, "e1"), "")
        {
            DescriptionResult = Result<string>.Ok("All documents"),
            OwnerResult = Result<string>.Ok("/users/admin")
        };
        var doc = new ResourceSerilizationModel(new DavResourceInfo("2", new DavEntryPath("/docs/a.txt"), date, date, false, true, 42, "abc", "e2", "1.0"), "text/plain")
        {
            MetaDataCollectionResult = Result<Dictionary<string, Dictionary<string, object>>>.Ok(
                new() { ["meta.project"] = new() { ["code"] = "X1" } })
        };
        var sub = new ResourceSerilizationModel(DavResourceInfo.Collection("3", new DavCollectionPath("/docs/sub/"), date, false, false, "e3"), "");
        var pfr = new AllPropRequest { AcceptType = acceptType };
        using var ww = WebWriters.GetWriter(acceptType);
        await ww.WriteStartDocumentAsync("");
        await ww.WriteStartObjectAsync("multistatus", false, "D", "DAV:", true);
        await ww.WriteStartArrayAsync("response");
        foreach (var r in new[] { folder, doc, sub })
        {
            await Serialization.SerializeAsync(ww, pfr, r, "/roles/admin");
        }
        await ww.WriteEndArrayAsync();
        await ww.WriteEndObjectAsync();
        await ww.WriteEndDocumentAsync();
        return ww.ToString();
    }

    [Fact]
    public async Task MultiStatus_Xml_ListsCollectionAndChildrenWithProperties()
    {
        XNamespace d = "DAV:";
        var xml = XDocument.Parse(await WriteMultiStatusAsync(EnumAcceptType.XML));
        Assert.Equal(d + "multistatus", xml.Root!.Name);
        var responses = xml.Root.Elements(d + "response").ToList();
        Assert.Equal(new[] { "/dav/docs/", "/dav/docs/a.txt", "/dav/docs/sub/" }, responses.Select(r => r.Element(d + "href")!.Value));
        var props = responses.Select(r => r.Element(d + "propstat")!.Element(d + "prop")!).ToList();
        Assert.NotNull(props[0].Element(d + "resourcetype")!.Element(d + "collection"));
        Assert.Equal("All documents", props[0].Element(d + "description")!.Value);
        Assert.Equal("/users/admin", props[0].Element(d + "owner")!.Value);
        Assert.NotNull(props[1].Element(d + "resourcetype")!.Element(d + "document"));
        Assert.Equal("42", props[1].Element(d + "getcontentlength")!.Value);
        Assert.Equal("text/plain", props[1].Element(d + "getcontenttype")!.Value);
        Assert.Equal("1", props[1].Element(d + "isreadonly")!.Value);
        Assert.Equal("Wed, 01 May 2024 10:00:00 GMT", props[1].Element(d + "getlastmodified")!.Value);
        Assert.Equal("X1", props[1].Element(d + "meta.project")!.Element(d + "code")!.Value);
        Assert.Equal("sub", props[2].Element(d + "displayname")!.Value);
    }

    [Fact]
    public async Task MultiStatus_Json_ListsCollectionAndChildrenWithProperties()
    {
        using var json = JsonDocument.Parse(await WriteMultiStatusAsync(EnumAcceptType.JSON));
        var responses = json.RootElement.GetProperty("multistatus").GetProperty("response").EnumerateArray().ToList();
        Assert.Equal(new[] { "/dav/docs/", "/dav/docs/a.txt", "/dav/docs/sub/" }, responses.Select(r => r.GetProperty("href").GetString()));
        var props = responses.Select(r => r.GetProperty("propstat").GetProperty("prop")).ToList();
        Assert.Equal(JsonValueKind.Object, props[0].GetProperty("resourcetype").GetProperty("collection").ValueKind);
        Assert.Equal("All documents", props[0].GetProperty("description").GetString());
        Assert.Equal("1", props[0].GetProperty("iscollection").GetString());
        Assert.Equal("42", props[1].GetProperty("getcontentlength").GetString());
        Assert.Equal("X1", props[1].GetProperty("meta.project").GetProperty("code").GetString());
        Assert.Equal("0", props[2].GetProperty("isroot").GetString());
    }

    [Fact]
    public void ObrorenException_BecomesDavException_KeepingStatus()
    {
        Exception ex = new ObrorenException(HttpStatusCode.Locked, AppErrorCode.IOError, "locked");
        var dav = ex.ToDavType();
        Assert.Equal(HttpStatusCode.Locked, dav.HttpStatusCode);
        Assert.Equal((int)AppErrorCode.IOError, dav.SubStatusCode);
        Assert.Equal(HttpStatusCode.Locked, FuncResponse.FromException(dav).HttpStatusCode);
    }
}
