using System.Collections.Generic;
using System.Threading.Tasks;
using EvviRel.WhatsApp.Core.Models;
using FluentResults;

namespace EvviRel.WhatsApp.Core.Services;

/// <summary>
/// WhatsApp operations on the current tenant's Evolution API instance
/// </summary>
public interface IWhatsAppService
{
    /// <summary>
    /// Sends a text message through the instance, which must be open
    /// </summary>
    /// <param name="phoneNumber">The recipient's phone number</param>
    /// <param name="message">The text, at most 4096 characters</param>
    Task<Result> SendTextMessageAsync(string phoneNumber, string message);

    /// <summary>
    /// Gets the instance's connection state (open, close, connecting)
    /// </summary>
    Task<Result<string>> GetInstanceStateAsync();

    /// <summary>
    /// Connects the instance, creating it when missing; returns its QR code while it is not open
    /// </summary>
    Task<Result<WhatsAppInstanceDto>> ConnectInstanceAsync();

    /// <summary>
    /// Checks whether the gateway has the instance; a failed fetch is a failure, not false
    /// </summary>
    Task<Result<bool>> CheckIfInstanceExistsAsync();

    /// <summary>
    /// Logs out the instance, which must be open
    /// </summary>
    Task<Result> LogoutAsync();

    /// <summary>
    /// Lists every instance that the gateway has
    /// </summary>
    Task<Result<List<WhatsAppInstanceDto>>> GetAllInstancesAsync();

    /// <summary>
    /// Gets a pairing code, a connection code and a QR code for the instance
    /// </summary>
    /// <param name="number">The phone number to pair</param>
    Task<Result<ConnectResponseDto>> GetCodeAsync(string number);
}
