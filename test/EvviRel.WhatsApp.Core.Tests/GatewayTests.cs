/*
 * Runs IWhatsAppService, taken from an application started with each test's settings, through a
 * session's whole course under both API versions. A session is created unpaired with a QR code,
 * paired by TestApplication.PairAsync in the phone's place, and then used to send and log out.
 * Other tests check that an unreachable or refusing gateway yields failures rather than a created
 * instance, that a bad base URI names the key of the version in use, and that a tenant's name
 * replaces the configured instance name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using EvviRel.WhatsApp.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp.MultiTenancy;
using Xunit;

namespace EvviRel.WhatsApp.Core.Tests;

/// <summary>
/// IWhatsAppService as the module joins it, against the gateway stand-in.
/// </summary>
public class GatewayTests
{
    /// <summary>
    /// Every call starts a new application, so each test gets its own container. configureServices
    /// can swap registrations, as the tenant test does with ICurrentTenant.
    /// </summary>
    private static async Task<IWhatsAppService> ServiceAsync(Dictionary<string, string?> settings,
        Action<IServiceCollection>? configureServices = null)
    {
        var application = await TestApplication.StartAsync(settings, configureServices);
        return application.ServiceProvider.GetRequiredService<IWhatsAppService>();
    }

    [Theory]
    [InlineData("V1")]
    [InlineData("V2")]
    public async Task Session_is_created_shown_as_QR_and_paired(string version)
    {
        // A new name per test means no instance of that name exists yet, so the first existence
        // check must be false.
        var instanceName = Guid.NewGuid().ToString("N");
        var service = await ServiceAsync(await TestApplication.SettingsAsync(version, instanceName));

        Assert.False((await service.CheckIfInstanceExistsAsync()).Value);
        var unpaired = await service.ConnectInstanceAsync();
        Assert.True(unpaired.IsSuccess);
        Assert.StartsWith("data:image/png;base64,", unpaired.Value.QrCode);
        Assert.False(unpaired.Value.IsOpen);
        Assert.True((await service.CheckIfInstanceExistsAsync()).Value);
        Assert.False(string.IsNullOrEmpty((await service.GetCodeAsync("5511987654321")).Value.PairingCode));

        // Pairing succeeds only while the instance is connecting, which the earlier connect
        // ensured.
        await TestApplication.PairAsync(version, instanceName, "5511987654321", "Ana Souza");

        var paired = await service.ConnectInstanceAsync();
        Assert.True(paired.Value.IsOpen);
        Assert.Equal("+5511987654321", paired.Value.ConnectedNumber);
        Assert.Equal("Ana Souza", paired.Value.ProfileName);
        Assert.Equal("open", (await service.GetInstanceStateAsync()).Value);
        var listed = Assert.Single((await service.GetAllInstancesAsync()).Value, x => x.InstanceName == instanceName);
        Assert.Equal("+5511987654321", listed.ConnectedNumber);
        // The v1 listing carries no connection state, so the listed session counts as open only
        // under V2.
        Assert.Equal(version == "V2", listed.IsOpen);
    }

    [Theory]
    [InlineData("V1")]
    [InlineData("V2")]
    public async Task Messages_and_logout_need_an_open_session(string version)
    {
        var instanceName = Guid.NewGuid().ToString("N");
        var service = await ServiceAsync(await TestApplication.SettingsAsync(version, instanceName));
        await service.ConnectInstanceAsync();

        // The instance exists and is connecting, yet both calls fail with the not-connected text.
        Assert.Equal("WhatsApp is not connected.", (await service.SendTextMessageAsync("5511912345678", "Hello")).Errors.Single().Message);
        Assert.Equal("WhatsApp is not connected.", (await service.LogoutAsync()).Errors.Single().Message);

        await TestApplication.PairAsync(version, instanceName, "5511987654321", "Ana Souza");

        // The stand-in refuses the other version's payload shape.
        Assert.True((await service.SendTextMessageAsync("5511912345678", "Hello")).IsSuccess);
        Assert.True((await service.LogoutAsync()).IsSuccess);
        Assert.Equal("close", (await service.GetInstanceStateAsync()).Value);
    }

    [Fact]
    public async Task A_failed_fetch_stays_a_failure_and_creates_nothing()
    {
        var instanceName = Guid.NewGuid().ToString("N");
        var settings = await TestApplication.SettingsAsync("V1", instanceName);
        // With the base URI pointed where nothing answers, both the check and the connect must
        // fail. A failed fetch must not read as a missing instance and lead to a create.
        settings["WhatsApp:BaseUri"] = TestApplication.ClosedUrl();
        var unreachable = await ServiceAsync(settings);

        Assert.True((await unreachable.CheckIfInstanceExistsAsync()).IsFailed);
        Assert.True((await unreachable.ConnectInstanceAsync()).IsFailed);

        settings = await TestApplication.SettingsAsync("V1", instanceName);
        settings["WhatsApp:ApiKey"] = "wrong-key";
        var refused = await ServiceAsync(settings);

        Assert.True((await refused.ConnectInstanceAsync()).IsFailed);
        var state = await TestApplication.SendToGatewayAsync("V1", HttpMethod.Get, $"instance/connectionState/{instanceName}");
        Assert.Equal(System.Net.HttpStatusCode.NotFound, state.StatusCode);
    }

    [Theory]
    [InlineData("V1", "", "WhatsApp:BaseUri")]
    [InlineData("V2", "ftp://127.0.0.1/", "WhatsApp:V2:BaseUri")]
    public async Task An_invalid_BaseUri_fails_naming_its_key(string version, string baseUri, string key)
    {
        var settings = await TestApplication.SettingsAsync(version, "default");
        // Only the base URI key of the version under test is spoiled: an empty value for V1, a
        // non-HTTP scheme for V2.
        settings[version == "V2" ? "WhatsApp:V2:BaseUri" : "WhatsApp:BaseUri"] = baseUri;
        var service = await ServiceAsync(settings);

        var result = await service.ConnectInstanceAsync();

        Assert.Contains(key + " is empty or invalid", result.Errors.Single().Message);
    }

    [Fact]
    public async Task The_tenant_name_names_the_session()
    {
        var tenantName = Guid.NewGuid().ToString("N");
        // The settings name the instance "default", but the tenant's name must win.
        var service = await ServiceAsync(await TestApplication.SettingsAsync("V2", "default"),
            services => services.Replace(ServiceDescriptor.Singleton<ICurrentTenant>(new NamedTenant(tenantName))));

        await service.ConnectInstanceAsync();

        var state = await TestApplication.SendToGatewayAsync("V2", HttpMethod.Get, $"instance/connectionState/{tenantName}");
        Assert.True(state.IsSuccessStatusCode);
    }

    private class NamedTenant(string name) : ICurrentTenant
    {
        public string? Name { get; } = name;
    }
}
