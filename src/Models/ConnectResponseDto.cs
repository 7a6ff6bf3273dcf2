using System.Text.Json.Serialization;

namespace EvviRel.WhatsApp.Core.Models;

/// <summary>
/// Response DTO for connection endpoint
/// </summary>
public class ConnectResponseDto
{
    /// <summary>
    /// Pairing code for connection
    /// </summary>
    [JsonPropertyName("pairingCode")]
    public string? PairingCode { get; set; }

    /// <summary>
    /// Connection code
    /// </summary>
    [JsonPropertyName("code")]
    public string? Code { get; set; }

    /// <summary>
    /// Base64 encoded QR code image for scanning
    /// </summary>
    [JsonPropertyName("base64")]
    public string? Base64 { get; set; }

    /// <summary>
    /// Connection count
    /// </summary>
    [JsonPropertyName("count")]
    public int Count { get; set; }
}
