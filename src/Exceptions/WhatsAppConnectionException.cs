using System;

namespace EvviRel.WhatsApp.Core.Exceptions;

/// <summary>
/// Exception thrown when WhatsApp connection operations fail
/// </summary>
public class WhatsAppConnectionException : WhatsAppException
{
    /// <summary>
    /// Creates a new WhatsAppConnectionException
    /// </summary>
    /// <param name="message">Connection error message</param>
    public WhatsAppConnectionException(string message) : base($"WhatsApp connection error: {message}")
    {
    }

    /// <summary>
    /// Creates a new WhatsAppConnectionException with inner exception
    /// </summary>
    /// <param name="message">Connection error message</param>
    /// <param name="innerException">Inner exception</param>
    public WhatsAppConnectionException(string message, Exception innerException) 
        : base($"WhatsApp connection error: {message}", innerException)
    {
    }
}
