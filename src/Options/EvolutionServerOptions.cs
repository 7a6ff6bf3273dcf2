/*
 * Holds a base URI and API key, both defaulting to empty.
 */
namespace EvviRel.WhatsApp.Core.Options;

public class EvolutionServerOptions
{
    public string BaseUri { get; set; } = string.Empty;
    public string ApiKey { get; set; } = string.Empty;
}
