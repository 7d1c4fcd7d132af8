using Obroren.PrincipalService;
using Obroren.Server;
using Obroren.SettingStore;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddObrorenSettingStore();
builder.Services.AddObrorenPrincipalService(options => builder.Configuration.GetSection("PrincipalServiceConfiguration").Bind(options));
builder.Services.AddObroren(_ => { });

var app = builder.Build();
app.UseObrorenPrincipalService();
app.UseObroren();
app.Run();

public partial class Program { }
