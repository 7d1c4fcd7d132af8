using Microsoft.Extensions.FileProviders;
using Obroren.Base;
using Obroren.Initialize;
using Obroren.PrincipalService;
using Obroren.Server;
using Obroren.SettingStore;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddObrorenSettingStore();
builder.Services.AddObrorenPrincipalService(options => options.BindConfiguration(builder.Configuration.GetSection("PrincipalServiceConfiguration")));
builder.Services.AddObroren(_ => { });

var app = builder.Build();
// Installs the web UI, plug-ins and starter repositories of this release before anything loads them.
var startupSettings = app.Services.GetRequiredService<IStartupSettings>();
ComponentUpdater.UpdateBaseUri = new Uri(app.Configuration["Obroren:UpdateBaseUri"]!);
await ComponentUpdater.UpdateComponentsAsync(app.Logger, typeof(Program).Assembly.GetName().Version!, startupSettings);
app.UseObrorenPrincipalService();
app.UseObroren();
// The WebDAV middleware rewrites a browser's GET of a collection to /ui/index.html: the UI the updater installed.
var uiLocation = Path.Combine(startupSettings.WebRoot, "UI");
if (Directory.Exists(uiLocation))
    app.UseStaticFiles(new StaticFileOptions { RequestPath = "/ui", FileProvider = new PhysicalFileProvider(uiLocation) });
app.Run();
