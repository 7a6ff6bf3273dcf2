using System.Security.Claims;
using EvviRel.WhatsApp.Core;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.Extensions.FileProviders;
using Volo.Abp.Modularity;

var builder = WebApplication.CreateBuilder(args);

// Sign-in stand-in: the login path signs the visitor in as a local user, so [Authorize] stays in
// force and an anonymous request is sent here first.
builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
    .AddCookie(options => options.LoginPath = "/Account/Login");
builder.Services.AddAuthorization();

var abpApplication = await builder.Services.AddApplicationAsync<ExampleHostModule>();
var app = builder.Build();
await abpApplication.InitializeAsync(app.Services);

// The page's client libraries, installed from npm (package.json), are served under /libs.
var nodeModules = Path.Combine(app.Environment.ContentRootPath, "node_modules");
if (Directory.Exists(nodeModules))
{
    app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(nodeModules), RequestPath = "/libs" });
}

app.UseRouting();
app.UseAuthentication();
app.UseAuthorization();

app.MapGet("/", () => Results.Redirect("/EvviRel/WhatsApp/Core"));
app.MapGet("/Account/Login", async (HttpContext context, string? returnUrl) =>
{
    var identity = new ClaimsIdentity([new Claim(ClaimTypes.Name, "local user")], CookieAuthenticationDefaults.AuthenticationScheme);
    await context.SignInAsync(new ClaimsPrincipal(identity));
    return Results.LocalRedirect(string.IsNullOrEmpty(returnUrl) ? "/" : returnUrl);
});
app.MapRazorPages();

await app.RunAsync();

[DependsOn(typeof(EvviRelWhatsAppCoreModule))]
public class ExampleHostModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddWhatsApp(context.Services.GetConfiguration().GetSection("WhatsApp"));
    }
}
