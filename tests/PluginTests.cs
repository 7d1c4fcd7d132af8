using Microsoft.Extensions.Logging.Abstractions;
using Obroren.Base;
using Obroren.ContentConversionService;
using Obroren.PlugIns;
using Obroren.SettingStore;
using Xunit;

namespace Obroren.Tests;

public class PluginTests
{
    // A 2x2 PNG.
    private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAFklEQVR4nGP8z8DAwMDAxMDAwMDAAAANHQEDasKb6QAAAABJRU5ErkJggg==");

    [Fact]
    public async Task ConverterPlugInIsLoadedFromPlugInFolderAndRunForItsInputType()
    {
        // The thumbnail plug-in (042) is deployed by the build under the output's default PlugInsLocation.
        var config = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(config, "Obroren.ContentConverters.ImageThumnailCreator.ImageThumnailCreator.json"), "{\"MaxFileSize\":\"7\"}");
        var startup = new StartupSettings { ConfigLocation = config, PlugInsLocation = Path.Combine(AppContext.BaseDirectory, "wwwroot", "app_data", ".obroren", "plugins") };
        IContentConversionService service = new ContentConverterService(new SettingStore.SettingStore(startup, null, NullLogger<ISettingStore>.Instance), NullLogger<IContentConvertor>.Instance);

        Assert.Contains("png", service.GetTypesByOutput("tmb.jpg"));
        Assert.Equal("7", service.GetPlugInSettings("png", "tmb.jpg")["MaxFileSize"].ToString());
        var output = (MemoryStream)await service.ConvertAsync("photo.PNG", "tmb.jpg", new MemoryStream(Png), string.Empty, name => Task.FromResult(Png));
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, output.ToArray()[..2]);
    }
}
