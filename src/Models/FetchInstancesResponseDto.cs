using System.Text.Json.Serialization;

namespace EvviRel.WhatsApp.Core.Models;

/// <summary>
/// Response DTO for fetching instance information
/// </summary>
public class FetchInstancesResponseDto
{
    /// <summary>
    /// Instance information
    /// </summary>
    [JsonPropertyName("instance")]
    public InstanceInfoDto Instance { get; set; } = new();
}

/// <summary>
/// Instance information DTO
/// </summary>
public class InstanceInfoDto
{
    /// <summary>
    /// Instance name
    /// </summary>
    [JsonPropertyName("instanceName")]
    public string InstanceName { get; set; } = string.Empty;

    /// <summary>
    /// Instance status
    /// </summary>
    [JsonIgnore]
    public string Status { get; set; } = string.Empty;

    /// <summary>
    /// API key
    /// </summary>
    [JsonPropertyName("apiKey")]
    public string ApiKey { get; set; } = string.Empty;

    /// <summary>
    /// Instance owner phone number
    /// </summary>
    [JsonPropertyName("owner")]
    public string? Owner { get; set; }

    /// <summary>
    /// Profile name
    /// </summary>
    [JsonPropertyName("profileName")]
    public string? ProfileName { get; set; }

    /// <summary>
    /// Profile picture URL
    /// </summary>
    [JsonIgnore]
    public string? ProfilePictureUrl { get; set; } = string.Empty;

    /// <summary>
    /// Profile status
    /// </summary>
    [JsonIgnore]
    public string? ProfileStatus { get; set; } = string.Empty;
}
