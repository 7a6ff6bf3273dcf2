using System.ComponentModel.DataAnnotations;

namespace EvviRel.WhatsApp.Core.Options;

/// <summary>
/// Configuration options for WhatsApp Core module
/// </summary>
public class WhatsAppOptions
{
    /// <summary>
    /// Base URI for the Evolution API server (V1)
    /// </summary>
    [Required]
    [Url]
    public string BaseUri { get; set; } = string.Empty;

    /// <summary>
    /// API key for authenticating with Evolution API (V1)
    /// </summary>
    [Required]
    [MinLength(1)]
    public string ApiKey { get; set; } = string.Empty;

    /// <summary>
    /// V2-specific server configuration
    /// </summary>
    public EvolutionServerOptions V2 { get; set; } = new();

    /// <summary>
    /// Default instance name for WhatsApp connections
    /// </summary>
    public string DefaultInstanceName { get; set; } = "default";

    /// <summary>
    /// Request timeout in seconds
    /// </summary>
    [Range(1, 300)]
    public int TimeoutSeconds { get; set; } = 30;

    /// <summary>
    /// Enable detailed logging for debugging purposes
    /// </summary>
    public bool EnableDetailedLogging { get; set; } = false;
}
