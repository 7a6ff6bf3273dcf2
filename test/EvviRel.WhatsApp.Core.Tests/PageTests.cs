/*
 * Drives the module's pairing page end to end through an in-memory web host whose configuration
 * points at a test WhatsApp gateway. Each test builds its host from SettingsAsync with a fresh
 * GUID instance name, so tests sharing one gateway never touch each other's instance. The main
 * test follows the order a user takes: read the antiforgery token, request a pairing code, pair on
 * the gateway, then check the page, the Refresh handler and Logout. PostAsync carries the token
 * and form fields for every handler post.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace EvviRel.WhatsApp.Core.Tests;

/// <summary>
/// The pairing page through the example host, with the gateway stand-in.
/// </summary>
public class PageTests
{
    private const string Page = "/EvviRel/WhatsApp/Core";

    /// <summary>
    /// Each entry is applied with UseSetting, so these values override the host's own configuration
    /// keys.
    /// </summary>
    private static WebApplicationFactory<Program> Host(Dictionary<string, string?> settings)
    {
        return new WebApplicationFactory<Program>().WithWebHostBuilder(builder =>
        {
            foreach (var (key, value) in settings)
            {
                builder.UseSetting(key, value);
            }
        });
    }

    [Fact]
    public async Task An_anonymous_visitor_is_sent_to_sign_in()
    {
        using var host = Host(await TestApplication.SettingsAsync("V1", Guid.NewGuid().ToString("N")));
        // Redirects are not followed, so the 302 and its Location header can be checked instead of
        // the login page's content.
        var client = host.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        var response = await client.GetAsync(Page);

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.StartsWith("/Account/Login", response.Headers.Location!.PathAndQuery);
    }

    [Fact]
    public async Task Signed_in_user_pairs_refreshes_and_logs_out()
    {
        var instanceName = Guid.NewGuid().ToString("N");
        using var host = Host(await TestApplication.SettingsAsync("V1", instanceName));
        var client = host.CreateClient();

        var unpaired = await client.GetStringAsync("/");
        Assert.Contains("class=\"qr-code-image\"", unpaired);
        // The hidden antiforgery value is read once and reused for every post; if the pattern
        // fails to match, Groups[1].Value is an empty string.
        var token = Regex.Match(unpaired, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

        var code = await PostAsync(client, "GetBarCodeOrParingCode", token, ("number", "5511987654321999"));
        Assert.True(code.GetProperty("success").GetBoolean());
        Assert.False(string.IsNullOrEmpty(code.GetProperty("result").GetProperty("pairingCode").GetString()));

        await TestApplication.PairAsync("V1", instanceName, "5511987654321", "Ana Souza");

        // Decoding turns HTML entities back into plain text before the number and profile name are
        // searched for.
        var paired = WebUtility.HtmlDecode(await client.GetStringAsync(Page));
        Assert.Contains("+5511987654321", paired);
        Assert.Contains("Ana Souza", paired);

        var refresh = await client.GetFromJsonAsync<JsonElement>(Page + "?handler=Refresh");
        Assert.True(refresh.GetProperty("success").GetBoolean());
        Assert.Equal("+5511987654321", refresh.GetProperty("instance").GetProperty("connectedNumber").GetString());

        Assert.True((await PostAsync(client, "Logout", token)).GetProperty("success").GetBoolean());
        // Once logged out the instance is no longer connected, so a second Logout must fail with
        // this exact message.
        var again = await PostAsync(client, "Logout", token);
        Assert.False(again.GetProperty("success").GetBoolean());
        Assert.Equal("WhatsApp is not connected.", again.GetProperty("error").GetString());
    }

    [Fact]
    public async Task The_page_shows_the_gateway_failure()
    {
        var settings = await TestApplication.SettingsAsync("V1", Guid.NewGuid().ToString("N"));
        // Pointing BaseUri at a loopback port with no listener makes the page's instance check
        // fail and render the error alert.
        settings["WhatsApp:BaseUri"] = TestApplication.ClosedUrl();
        using var host = Host(settings);

        var page = await host.CreateClient().GetStringAsync(Page);

        Assert.Matches("<abp-alert[^>]*>\\s*<h4>Could not connect to WhatsApp</h4>\\s*<p>Failed to check instance existence", page);
    }

    private static async Task<JsonElement> PostAsync(HttpClient client, string handler, string token,
        params (string Name, string Value)[] fields)
    {
        var form = new List<KeyValuePair<string, string>> { new("__RequestVerificationToken", token) };
        foreach (var (name, value) in fields)
        {
            form.Add(new(name, value));
        }

        // The response body is parsed as JSON whatever its status code, so handler failures still
        // reach the caller's asserts.
        var response = await client.PostAsync($"{Page}?handler={handler}", new FormUrlEncodedContent(form));
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }
}
