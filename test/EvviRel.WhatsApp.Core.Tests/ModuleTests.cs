/*
 * Starts the module's application and checks what it serves. IWhatsAppService must resolve to
 * WhatsAppService, and its localization texts must resolve. SendTextMessageAsync must refuse bad
 * input with the matching text. IWhatsAppEndpointResolver must pick the base URI and key that
 * match the version setting.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvviRel.WhatsApp.Core.Localization;
using EvviRel.WhatsApp.Core.Options;
using EvviRel.WhatsApp.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Xunit;

namespace EvviRel.WhatsApp.Core.Tests;

public class ModuleTests
{
    [Fact]
    public async Task Module_starts_and_serves_WhatsAppService_with_its_texts()
    {
        using var application = await TestApplication.StartAsync(new());

        var service = application.ServiceProvider.GetRequiredService<IWhatsAppService>();
        var localizer = application.ServiceProvider.GetRequiredService<IStringLocalizer<EvviRelWhatsAppCoreResource>>();

        Assert.IsType<WhatsAppService>(service);
        // A defined key gives its English text. An unknown key comes back as itself and is marked
        // as not found.
        Assert.Equal("WhatsApp is not connected.", localizer["Error:NotConnected"].Value);
        Assert.True(localizer["No:Such:Key"].ResourceNotFound);
        Assert.Equal("No:Such:Key", localizer["No:Such:Key"].Value);
    }

    [Theory]
    [InlineData(" ", "Hello", "The phone number is empty.")]
    [InlineData("5511987654321", "", "The message is empty.")]
    [InlineData("5511987654321", null, "The message is longer than 4096 characters.")]
    public async Task SendTextMessage_refuses_invalid_input(string number, string? message, string error)
    {
        using var application = await TestApplication.StartAsync(new());
        var service = application.ServiceProvider.GetRequiredService<IWhatsAppService>();

        var result = await service.SendTextMessageAsync(number, message ?? new string('a', 4097));

        Assert.True(result.IsFailed);
        Assert.Equal(error, result.Errors.Single().Message);
    }

    [Theory]
    [InlineData(null, WhatsAppApiVersion.V1, "http://v1/", "key-1")]
    [InlineData(" v2 ", WhatsAppApiVersion.V2, "http://v2/", "key-2")]
    [InlineData("2", WhatsAppApiVersion.V2, "http://v2/", "key-2")]
    public async Task Endpoint_follows_the_version_setting(string? setting, WhatsAppApiVersion version, string baseUri, string apiKey)
    {
        // The version setting is read from "Settings:EvviRel.WhatsApp.ApiVersion". When it is
        // unset, V1 is chosen. The value " v2 " also picks V2, so it is trimmed and compared
        // without regard to case, and "2" picks V2 as well.
        var settings = new Dictionary<string, string?>
        {
            ["WhatsApp:BaseUri"] = "http://v1/",
            ["WhatsApp:ApiKey"] = "key-1",
            ["WhatsApp:V2:BaseUri"] = "http://v2/",
            ["WhatsApp:V2:ApiKey"] = "key-2",
            ["Settings:EvviRel.WhatsApp.ApiVersion"] = setting
        };
        using var application = await TestApplication.StartAsync(settings);

        var endpoint = await application.ServiceProvider.GetRequiredService<IWhatsAppEndpointResolver>().ResolveAsync();

        // Version 1 takes the WhatsApp:BaseUri and WhatsApp:ApiKey pair, and version 2 takes the
        // WhatsApp:V2 pair.
        Assert.Equal(new WhatsAppEndpoint(version, baseUri, apiKey), endpoint);
    }
}
