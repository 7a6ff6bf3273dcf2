using System.Text.Json.Serialization;

namespace EvviRel.WhatsApp.Core.Models;

/// <summary>
/// Request DTO for creating a new WhatsApp instance
/// </summary>
public class CreateInstanceRequestDto
{
    /// <summary>
    /// Name of the instance to create
    /// </summary>
    [JsonPropertyName("instanceName")]
    public string InstanceName { get; set; } = string.Empty;

    /// <summary>
    /// Hash/token for the instance
    /// </summary>
    [JsonPropertyName("token")]
    public string Token { get; set; } = string.Empty;

    /// <summary>
    /// Whether to generate QR code for this instance
    /// </summary>
    [JsonPropertyName("qrcode")]
    public bool QrCode { get; set; } = true;

    /// <summary>
    /// Integration settings
    /// </summary>
    [JsonPropertyName("integration")]
    public string Integration { get; set; } = "WHATSAPP-BAILEYS";
}
