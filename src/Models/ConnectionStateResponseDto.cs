using System.Text.Json.Serialization;

namespace EvviRel.WhatsApp.Core.Models;

/// <summary>
/// Response DTO for connection state endpoint
/// </summary>
public class ConnectionStateResponseDto
{
    /// <summary>
    /// Instance information
    /// </summary>
    [JsonPropertyName("instance")]
    public ConnectionStateDto Instance { get; set; } = new();
}

/// <summary>
/// Connection state information
/// </summary>
public class ConnectionStateDto
{
    /// <summary>
    /// Name of the instance
    /// </summary>
    [JsonPropertyName("instanceName")]
    public string InstanceName { get; set; } = string.Empty;

    /// <summary>
    /// Current state of the connection (open, close, connecting)
    /// </summary>
    [JsonPropertyName("state")]
    public string State { get; set; } = string.Empty;
}
