using System.Text.Json.Serialization;

namespace EvviRel.WhatsApp.Core.Models;

/// <summary>
/// Represents a WhatsApp instance with its current state and configuration.
/// This is a record type that provides value equality and immutability.
/// </summary>
/// <param name="InstanceName">The name of the WhatsApp instance</param>
/// <param name="QrCode">QR code for connection (base64 encoded if available)</param>
/// <param name="State">Current state of the instance (open, close, connecting)</param>
/// <param name="IsOpen">Whether the instance is connected and ready</param>
public record WhatsAppInstanceDto(
    [property: JsonPropertyName("instanceName")]
    string InstanceName,
    
    [property: JsonPropertyName("qrCode")]
    string QrCode,
    
    [property: JsonPropertyName("state")]
    string State,
    
    [property: JsonPropertyName("isOpen")]
    bool IsOpen)
{
    /// <summary>
    /// Phone number that is connected to this WhatsApp instance.
    /// Only populated when IsOpen is true.
    /// </summary>
    [JsonPropertyName("connectedNumber")]
    public string? ConnectedNumber { get; init; }

    /// <summary>
    /// WhatsApp profile name associated with the connected number.
    /// Only populated when IsOpen is true.
    /// </summary>
    [JsonPropertyName("profileName")]
    public string? ProfileName { get; init; }
};
