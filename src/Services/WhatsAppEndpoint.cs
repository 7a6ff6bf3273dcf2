using EvviRel.WhatsApp.Core.Options;

namespace EvviRel.WhatsApp.Core.Services;

/// <summary>
/// A concrete gateway to call: which Evolution API branch (v1 or v2) and with which
/// credentials.
/// </summary>
/// <param name="Version">The Evolution API branch to use for route and payload mapping.</param>
/// <param name="BaseUri">The Evolution API gateway base URI (e.g. http://host:8080/).</param>
/// <param name="ApiKey">The API key sent in the "apiKey" header.</param>
public record WhatsAppEndpoint(WhatsAppApiVersion Version, string BaseUri, string ApiKey);
