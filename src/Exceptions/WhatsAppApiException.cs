namespace EvviRel.WhatsApp.Core.Exceptions;

/// <summary>
/// Exception thrown when Evolution API returns an error
/// </summary>
public class WhatsAppApiException : WhatsAppException
{
    /// <summary>
    /// HTTP status code from the API response
    /// </summary>
    public int? StatusCode { get; }

    /// <summary>
    /// API error code if available
    /// </summary>
    public string ErrorCode { get; }

    /// <summary>
    /// Creates a new WhatsAppApiException
    /// </summary>
    /// <param name="message">Error message</param>
    /// <param name="statusCode">HTTP status code</param>
    /// <param name="errorCode">API error code</param>
    public WhatsAppApiException(string message, int? statusCode = null, string errorCode = null) 
        : base($"WhatsApp API error: {message}")
    {
        // Both values are optional and stay null when not given; they are not part of the message.
        StatusCode = statusCode;
        ErrorCode = errorCode;
    }
}
