namespace EvviRel.WhatsApp.Core.Exceptions;

/// <summary>
/// Exception thrown when WhatsApp instance operations fail
/// </summary>
public class WhatsAppInstanceException : WhatsAppException
{
    /// <summary>
    /// Name of the instance that caused the error
    /// </summary>
    public string InstanceName { get; }

    /// <summary>
    /// Creates a new WhatsAppInstanceException
    /// </summary>
    /// <param name="instanceName">Name of the instance</param>
    /// <param name="message">Error message</param>
    public WhatsAppInstanceException(string instanceName, string message) 
        : base($"WhatsApp instance '{instanceName}' error: {message}")
    {
        // Also embedded in the message text in quotes, so an empty name still produces a readable
        // message.
        InstanceName = instanceName;
    }
}
