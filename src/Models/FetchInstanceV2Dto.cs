/*
 * Maps one instance entry from JSON, where the name defaults to empty while connection status,
 * owner JID and profile name may be null.
 */
using System.Text.Json.Serialization;

namespace EvviRel.WhatsApp.Core.Models;

public class FetchInstanceV2Dto
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("connectionStatus")]
    public string? ConnectionStatus { get; set; }

    [JsonPropertyName("ownerJid")]
    public string? OwnerJid { get; set; }

    [JsonPropertyName("profileName")]
    public string? ProfileName { get; set; }
}
