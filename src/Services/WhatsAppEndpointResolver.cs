/*
 * Chooses the server address and key by reading a version setting on every ResolveAsync call and
 * pairing it with options captured once in the constructor. A V2 setting selects the nested V2
 * options; anything else, including a missing setting, selects the top-level ones.
 */
using System;
using System.Threading.Tasks;
using EvviRel.WhatsApp.Core.Options;
using Microsoft.Extensions.Options;
using Volo.Abp.Settings;

namespace EvviRel.WhatsApp.Core.Services;

public class WhatsAppEndpointResolver : IWhatsAppEndpointResolver
{
    private readonly ISettingProvider _settingProvider;
    private readonly WhatsAppOptions _options;

    public WhatsAppEndpointResolver(
        ISettingProvider settingProvider,
        IOptions<WhatsAppOptions> options)
    {
        _settingProvider = settingProvider;
        _options = options.Value;
    }

    public virtual async Task<WhatsAppEndpoint> ResolveAsync()
    {
        var version = ParseVersion(await _settingProvider.GetOrNullAsync("EvviRel.WhatsApp.ApiVersion"));

        return version == WhatsAppApiVersion.V2
            ? new WhatsAppEndpoint(version, _options.V2.BaseUri, _options.V2.ApiKey)
            : new WhatsAppEndpoint(version, _options.BaseUri, _options.ApiKey);
    }

    /// <summary>
    /// Trims before matching, so " v2 " and "2" give V2, while null, "3" or "V1" give V1.
    /// </summary>
    public static WhatsAppApiVersion ParseVersion(string value)
    {
        var trimmed = value?.Trim();
        if (string.Equals(trimmed, "V2", StringComparison.OrdinalIgnoreCase) || trimmed == "2")
        {
            return WhatsAppApiVersion.V2;
        }

        return WhatsAppApiVersion.V1;
    }
}
