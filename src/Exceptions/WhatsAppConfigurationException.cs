namespace EvviRel.WhatsApp.Core.Exceptions;

/// <summary>
/// Exception thrown when WhatsApp configuration is invalid or missing
/// </summary>
public class WhatsAppConfigurationException : WhatsAppException
{
    /// <summary>
    /// Creates a new WhatsAppConfigurationException
    /// </summary>
    /// <param name="message">Configuration error message</param>
    public WhatsAppConfigurationException(string message) : base($"WhatsApp configuration error: {message}")
    {
    }
}
