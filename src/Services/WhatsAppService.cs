/*
 * Wraps an HTTP service behind methods that return FluentResults results instead of throwing.
 * Sending and logout first call GetInstanceStateAsync and go on only when it reports exactly
 * "open", then return the HTTP call's result as is, while the other methods forward straight to
 * the HTTP service. Thrown exceptions are logged and turned into failed results with localized
 * messages, and phone numbers are masked before they reach the log.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvviRel.WhatsApp.Core.Exceptions;
using EvviRel.WhatsApp.Core.Localization;
using EvviRel.WhatsApp.Core.Models;
using EvviRel.WhatsApp.Core.Options;
using FluentResults;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Settings;

namespace EvviRel.WhatsApp.Core.Services;

/// <summary>
/// Implementation of WhatsApp service for operations external to the Evolution API server
/// </summary>
public class WhatsAppService : IWhatsAppService, ITransientDependency
{
    private readonly EvolutionApiHttpService _httpService;
    private readonly ILogger<WhatsAppService> _logger;
    /// <summary>
    /// Resolves Error:* keys into the messages placed in failed results, which callers see instead
    /// of exception text, except for WhatsAppException while sending.
    /// </summary>
    private readonly IStringLocalizer<EvviRelWhatsAppCoreResource> _localizer;

    public WhatsAppService(
        EvolutionApiHttpService httpService,
        ILogger<WhatsAppService> logger,
        IStringLocalizer<EvviRelWhatsAppCoreResource> localizer)
    {
        _httpService = httpService;
        _logger = logger;
        _localizer = localizer;
    }

    /// <inheritdoc />
    public async Task<Result> SendTextMessageAsync(string phoneNumber, string message)
    {
        // Checks run cheapest first: phone, then text, then length, and only then the state query,
        // so invalid input never triggers an HTTP call.
        try
        {
            // Validate input parameters
            if (string.IsNullOrWhiteSpace(phoneNumber))
            {
                _logger.LogWarning("Attempted to send message with empty phone number");
                return Result.Fail(_localizer["Error:InvalidPhoneNumber"].Value);
            }

            // Whitespace-only text such as "  " fails here, but text with surrounding spaces is
            // passed on untrimmed.
            if (string.IsNullOrWhiteSpace(message))
            {
                _logger.LogWarning("Attempted to send empty message to {PhoneNumber}", MaskPhoneNumber(phoneNumber));
                return Result.Fail(_localizer["Error:EmptyMessage"].Value);
            }

            // Check message length (WhatsApp has a 4096 character limit for text messages)
            if (message.Length > 4096)
            {
                _logger.LogWarning("Attempted to send message that is too long ({Length} chars) to {PhoneNumber}", 
                    message.Length, MaskPhoneNumber(phoneNumber));
                // Length counts UTF-16 code units, so 4096 letters pass and 4097 fail, and emoji
                // take two units each.
                return Result.Fail(_localizer["Error:MessageTooLong"].Value);
            }

            // Check if instance is connected using the consolidated status check
            var stateResult = await GetInstanceStateAsync();
            // GetInstanceStateAsync catches exceptions from the HTTP call itself, so a failure
            // here arrives as a failed result rather than through the catch blocks below.
            if (stateResult.IsFailed)
            {
                // The generic connection message comes first and the state query's own errors are
                // appended, so callers see both the summary and the cause.
                return Result.Fail(_localizer["Error:ConnectionFailed"].Value)
                             .WithErrors(stateResult.Errors);
            }

            // Comparison is exact and case-sensitive, so "close", "connecting" or "Open" all block
            // sending.
            if (stateResult.Value != "open")
            {
                _logger.LogWarning("Attempted to send message while instance is not connected. State: {State}", stateResult.Value);
                return Result.Fail(_localizer["Error:NotConnected"].Value);
            }

            // Send the message
            return await _httpService.SendTextMessageAsync(phoneNumber, message);
        }
        catch (WhatsAppException ex)
        {
            // WhatsAppException text goes back to the caller as is, with any prefix such as
            // "WhatsApp API error: ", and is logged without a stack trace.
            _logger.LogError("WhatsApp-specific error while sending message to {PhoneNumber}: {Error}", 
                MaskPhoneNumber(phoneNumber), ex.Message);
            return Result.Fail(ex.Message);
        }
        catch (Exception ex)
        {
            // Any other exception is logged with its stack trace but reaches the caller only as a
            // generic localized send failure.
            _logger.LogError(ex, "Unexpected error while sending message to {PhoneNumber}", MaskPhoneNumber(phoneNumber));
            return Result.Fail(_localizer["Error:MessageSendFailed"].Value);
        }
    }

    /// <inheritdoc />
    public async Task<Result<string>> GetInstanceStateAsync()
    {
        // Failed results from the HTTP service pass through unchanged; only thrown exceptions are
        // replaced by a generic API failure.
        try
        {
            return await _httpService.GetInstanceStateAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while getting instance state");
            return Result.Fail<string>(_localizer["Error:ApiRequestFailed"].Value);
        }
    }

    /// <inheritdoc />
    public async Task<Result<WhatsAppInstanceDto>> ConnectInstanceAsync()
    {
        try
        {
            return await _httpService.ConnectInstanceAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while connecting to instance");
            return Result.Fail<WhatsAppInstanceDto>(_localizer["Error:ConnectionFailed"].Value);
        }
    }

    /// <inheritdoc />
    public async Task<Result<bool>> CheckIfInstanceExistsAsync()
    {
        try
        {
            return await _httpService.CheckIfInstanceExistsAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while checking if instance exists");
            return Result.Fail<bool>(_localizer["Error:ApiRequestFailed"].Value);
        }
    }

    /// <inheritdoc />
    public async Task<Result> LogoutAsync()
    {
        // Logout uses the same open-state gate as sending, so an instance that is closed or
        // connecting fails without an HTTP logout call.
        try
        {
            // Check if instance is connected first
            var stateResult = await GetInstanceStateAsync();
            if (stateResult.IsFailed)
            {
                return Result.Fail(_localizer["Error:ConnectionFailed"].Value)
                             .WithErrors(stateResult.Errors);
            }

            if (stateResult.Value != "open")
            {
                _logger.LogWarning("Attempted to logout from instance that is not connected. State: {State}", stateResult.Value);
                return Result.Fail(_localizer["Error:NotConnected"].Value);
            }

            return await _httpService.LogoutAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while logging out");
            // With no WhatsAppException branch here, even those exceptions surface only as the
            // generic logout message.
            return Result.Fail(_localizer["Error:LogoutFailed"].Value);
        }
    }

    /// <inheritdoc />
    public async Task<Result<List<WhatsAppInstanceDto>>> GetAllInstancesAsync()
    {
        try
        {
            return await _httpService.GetAllInstancesAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while getting all instances");
            return Result.Fail<List<WhatsAppInstanceDto>>(_localizer["Error:ApiRequestFailed"].Value);
        }
    }

    /// <inheritdoc />
    public async Task<Result<ConnectResponseDto>> GetCodeAsync(string number)
    {
        try
        {
            // Unlike sending, the number is not checked here and is passed straight through; it is
            // masked only in the failure log.
            return await _httpService.GetCodeAsync(number);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unexpected error while getting the pairing code for {PhoneNumber}", MaskPhoneNumber(number));
            return Result.Fail<ConnectResponseDto>(_localizer["Error:ApiRequestFailed"].Value);
        }
    }

    /// <summary>
    /// Masks phone number for logging to protect privacy
    /// </summary>
    /// <param name="phoneNumber">The phone number to mask</param>
    /// <returns>Masked phone number</returns>
    private static string MaskPhoneNumber(string phoneNumber)
    {
        // Null, empty or up to three characters become "****", so "123" shows no digit.
        if (string.IsNullOrEmpty(phoneNumber) || phoneNumber.Length < 4)
            return "****";
        
        // Keeps the first two and last two characters: "5511987654321" gives "55****21". Math.Max
        // keeps the tail start at 2 or more, so "1234" gives "12****34" without overlap.
        return phoneNumber.Substring(0, 2) + "****" + phoneNumber.Substring(Math.Max(2, phoneNumber.Length - 2));
    }
}
