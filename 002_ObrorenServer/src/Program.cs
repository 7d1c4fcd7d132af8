/*
 * Registers the setting store, the principal service bound to the PrincipalServiceConfiguration
 * section, and Obroren, then adds the principal-service middleware before Obroren's and runs.
 */
using Obroren.PrincipalService;
using Obroren.Server;
using Obroren.SettingStore;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddObrorenSettingStore();
builder.Services.AddObrorenPrincipalService(options => options.BindConfiguration(builder.Configuration.GetSection("PrincipalServiceConfiguration")));
builder.Services.AddObroren(_ => { });

var app = builder.Build();
app.UseObrorenPrincipalService();
app.UseObroren();
app.Run();
