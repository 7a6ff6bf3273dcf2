namespace EvviRel.WhatsApp.Core.Exceptions;

/// <summary>
/// Exception thrown when message validation fails
/// </summary>
public class WhatsAppMessageValidationException : WhatsAppException
{
    /// <summary>
    /// Creates a new WhatsAppMessageValidationException
    /// </summary>
    /// <param name="message">Validation error message</param>
    public WhatsAppMessageValidationException(string message) : base($"Message validation error: {message}")
    {
    }
}
