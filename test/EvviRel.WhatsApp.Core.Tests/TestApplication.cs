using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using EvolutionApi.Stub;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;

namespace EvviRel.WhatsApp.Core.Tests;

/// <summary>
/// Starts the module in an ABP application, with AddWhatsApp, as a host module does; and the
/// gateway stand-in on a loopback port, once for each version.
/// </summary>
public static class TestApplication
{
    public const string ApiKey = "test-key";

    private static readonly ConcurrentDictionary<string, Task<string>> Gateways = new();

    public static async Task<IAbpApplicationWithExternalServiceProvider> StartAsync(
        Dictionary<string, string?> settings,
        Action<IServiceCollection>? configureServices = null)
    {
        settings["Abp:Telemetry:IsEnabled"] = "false";
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
        var services = new ServiceCollection();
        services.ReplaceConfiguration(configuration);
        var application = await services.AddApplicationAsync<EvviRelWhatsAppCoreModule>();
        services.AddWhatsApp(configuration.GetSection("WhatsApp"));
        configureServices?.Invoke(services);
        await application.InitializeAsync(services.BuildServiceProvider());
        return application;
    }

    /// <summary>
    /// The module's settings for a gateway of this version, with an instance name of its own.
    /// </summary>
    public static async Task<Dictionary<string, string?>> SettingsAsync(string version, string instanceName)
    {
        var url = await GatewayUrlAsync(version);
        var prefix = version == "V2" ? "WhatsApp:V2:" : "WhatsApp:";
        return new Dictionary<string, string?>
        {
            ["Settings:EvviRel.WhatsApp.ApiVersion"] = version,
            [prefix + "BaseUri"] = url,
            [prefix + "ApiKey"] = ApiKey,
            ["WhatsApp:DefaultInstanceName"] = instanceName
        };
    }

    public static Task<string> GatewayUrlAsync(string version)
    {
        return Gateways.GetOrAdd(version, async _ =>
        {
            var gateway = Gateway.Create(["--Version", version, "--ApiKey", ApiKey, "--urls", "http://127.0.0.1:0"]);
            await gateway.StartAsync();
            return gateway.Urls.First();
        });
    }

    /// <summary>
    /// Plays the phone's part: the stand-in's pairing route opens the connecting instance.
    /// </summary>
    public static async Task PairAsync(string version, string instanceName, string number, string profileName)
    {
        var response = await SendToGatewayAsync(version, HttpMethod.Post,
            $"pair/{instanceName}?number={number}&profileName={Uri.EscapeDataString(profileName)}");
        response.EnsureSuccessStatusCode();
    }

    public static async Task<HttpResponseMessage> SendToGatewayAsync(string version, HttpMethod method, string path)
    {
        using var client = new HttpClient { BaseAddress = new Uri(await GatewayUrlAsync(version)) };
        var request = new HttpRequestMessage(method, path);
        request.Headers.Add("apiKey", ApiKey);
        return await client.SendAsync(request);
    }

    /// <summary>
    /// A loopback address on which nothing listens.
    /// </summary>
    public static string ClosedUrl()
    {
        var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return $"http://127.0.0.1:{port}/";
    }
}
