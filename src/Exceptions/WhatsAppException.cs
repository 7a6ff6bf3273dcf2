using System;
using Microsoft.Extensions.Logging;
using Volo.Abp;

namespace EvviRel.WhatsApp.Core.Exceptions;

/// <summary>
/// Exception thrown when WhatsApp operations fail
/// </summary>
public class WhatsAppException : BusinessException
{
    /// <summary>
    /// Creates a new WhatsAppException
    /// </summary>
    /// <param name="message">Error message</param>
    public WhatsAppException(string message) : base(message: message, logLevel: LogLevel.Warning)
    {
    }



    /// <summary>
    /// Creates a new WhatsAppException with inner exception
    /// </summary>
    /// <param name="message">Error message</param>
    /// <param name="innerException">Inner exception</param>
    public WhatsAppException(string message, Exception innerException) : base(message: message, innerException: innerException, logLevel: LogLevel.Warning)
    {
    }
}
