/*
 * Wraps the Evolution API gateway's instance and messaging routes behind methods that return
 * FluentResults values. Each public operation takes the instance name from the current tenant and
 * asks the endpoint resolver for the gateway version, base URI and key on each call. Requests go
 * through GetAsync, PostAsync or DeleteAsync into SendAsync, which checks the base URI, adds the
 * apiKey header and hands the response to ProcessResponseAsync. Differences between gateway
 * versions are handled in SendTextMessageAsync and FetchInstancesAsync, while ConnectInstanceAsync
 * chains lookup, creation, state check and QR retrieval. HTTP errors, bad JSON and exceptions are
 * logged and turned into failed results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using EvviRel.WhatsApp.Core.Models;
using EvviRel.WhatsApp.Core.Options;
using FluentResults;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Volo.Abp.MultiTenancy;

namespace EvviRel.WhatsApp.Core.Services;

/// <summary>
/// HTTP service for communicating with the Evolution API.
/// </summary>
public class EvolutionApiHttpService
{
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Read once from IOptions at construction, so later changes to the options are not seen by
    /// this instance.
    /// </summary>
    private readonly WhatsAppOptions _options;
    private readonly ICurrentTenant _currentTenant;
    /// <summary>
    /// Not cached in a field: every operation calls ResolveAsync again, so each request uses
    /// whatever endpoint the resolver returns at that moment.
    /// </summary>
    private readonly IWhatsAppEndpointResolver _endpointResolver;
    private readonly ILogger<EvolutionApiHttpService> _logger;
    /// <summary>
    /// Shared by request serialization and response parsing. Outgoing properties are written in
    /// camelCase, and incoming property names match regardless of case.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions;

    public EvolutionApiHttpService(
        HttpClient httpClient,
        IOptions<WhatsAppOptions> options,
        ICurrentTenant currentTenant,
        IWhatsAppEndpointResolver endpointResolver,
        ILogger<EvolutionApiHttpService> logger)
    {
        _httpClient = httpClient;
        _options = options.Value;
        _currentTenant = currentTenant;
        _endpointResolver = endpointResolver;
        _logger = logger;
        _jsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true
        };
    }

    /// <summary>
    /// Picks the gateway instance for the caller. For example, a tenant named "Acme" maps to
    /// "Acme". A missing, empty or whitespace-only tenant name falls back to DefaultInstanceName.
    /// The result is placed into route paths as is.
    /// </summary>
    private string GetInstanceName()
    {
        // If tenant has a name, use it. Otherwise use the default instance name.
        if (!string.IsNullOrWhiteSpace(_currentTenant.Name))
        {
            return _currentTenant.Name;
        }

        return _options.DefaultInstanceName;
    }

    /// <summary>
    /// Registers a new instance under the current instance name with QR pairing enabled. Success
    /// only means the gateway accepted the request, because the response body is not inspected.
    /// </summary>
    public async Task<Result> CreateInstanceAsync()
    {
        var instanceName = GetInstanceName();

        _logger.LogInformation("Creating WhatsApp instance: {InstanceName}", instanceName);

        try
        {
            // The token is 32 random bytes written as 64 uppercase hex characters. It is sent to
            // the gateway but not kept or returned by this class.
            var request = new CreateInstanceRequestDto
            {
                InstanceName = instanceName,
                Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)),
                QrCode = true,
                Integration = "WHATSAPP-BAILEYS"
            };

            var endpoint = await _endpointResolver.ResolveAsync();
            // Using object as the response type makes ProcessResponseAsync skip deserialization,
            // so any 2xx body counts as success.
            var result = await PostAsync<CreateInstanceRequestDto, object>(endpoint, "instance/create", request);

            if (result.IsSuccess)
            {
                _logger.LogInformation("Successfully created WhatsApp instance: {InstanceName}", instanceName);
                return Result.Ok();
            }

            _logger.LogError("Failed to create WhatsApp instance: {InstanceName}, Errors: {Errors}",
                instanceName, string.Join(", ", result.Errors.Select(e => e.Message)));
            return Result.Fail(result.Errors);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception while creating WhatsApp instance: {InstanceName}", instanceName);
            return Result.Fail($"Failed to create instance: {ex.Message}");
        }
    }

    /// <summary>
    /// The phone number is sent as given. Logs only ever see the masked form produced by
    /// MaskPhoneNumber.
    /// </summary>
    public async Task<Result> SendTextMessageAsync(string phoneNumber, string message)
    {
        var instanceName = GetInstanceName();

        _logger.LogInformation("Sending text message to {PhoneNumber} via instance {InstanceName}",
            MaskPhoneNumber(phoneNumber), instanceName);

        try
        {
            var endpoint = await _endpointResolver.ResolveAsync();
            var path = $"message/sendText/{instanceName}";

            // Both versions post to the same path and differ only in body shape. V2 takes a flat
            // number/text/delay/linkPreview body, while other versions nest the text under a text
            // message object and put delay, a "composing" presence and link preview under options.
            var result = endpoint.Version == WhatsAppApiVersion.V2
                ? await PostAsync<SendTextV2RequestDto, object>(endpoint, path, new SendTextV2RequestDto
                {
                    Number = phoneNumber,
                    Text = message,
                    Delay = 0,
                    LinkPreview = false
                })
                : await PostAsync<SendMessageRequestDto, object>(endpoint, path, new SendMessageRequestDto
                {
                    TextMessage = new TextMessageDto { Text = message },
                    Options = new MessageOptionsDto
                    {
                        Delay = 0,
                        Presence = "composing",
                        LinkPreview = false
                    },
                    Number = phoneNumber
                });

            if (result.IsSuccess)
            {
                _logger.LogInformation("Successfully sent text message to {PhoneNumber} via instance {InstanceName}",
                    MaskPhoneNumber(phoneNumber), instanceName);
                return Result.Ok();
            }

            _logger.LogError(
                "Failed to send text message to {PhoneNumber} via instance {InstanceName}, Errors: {Errors}",
                MaskPhoneNumber(phoneNumber), instanceName, string.Join(", ", result.Errors.Select(e => e.Message)));
            return Result.Fail(result.Errors);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception while sending text message to {PhoneNumber} via instance {InstanceName}",
                MaskPhoneNumber(phoneNumber), instanceName);
            return Result.Fail($"Failed to send message: {ex.Message}");
        }
    }

    /// <summary>
    /// Returns only the state string reported by the gateway; ConnectInstanceAsync treats "open" as
    /// connected.
    /// </summary>
    public async Task<Result<string>> GetInstanceStateAsync()
    {
        var instanceName = GetInstanceName();
        _logger.LogDebug("Getting connection state for instance: {InstanceName}", instanceName);

        try
        {
            var endpoint = await _endpointResolver.ResolveAsync();
            var result = await GetAsync<ConnectionStateResponseDto>(endpoint, $"instance/connectionState/{instanceName}");
            // A successful call with no Instance object goes to the failure branch below. An
            // Instance with a null State still succeeds and reports "unknown".
            if (result.IsSuccess && result.Value?.Instance != null)
            {
                var state = result.Value.Instance.State ?? "unknown";
                _logger.LogDebug("Instance {InstanceName} state: {State}", instanceName, state);
                return Result.Ok(state);
            }

            _logger.LogError("Failed to get connection state for instance {InstanceName}, Errors: {Errors}",
                instanceName, string.Join(", ", result.Errors.Select(e => e.Message)));
            return Result.Fail<string>(result.Errors);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception while getting connection state for instance: {InstanceName}", instanceName);
            return Result.Fail<string>($"Failed to get connection state: {ex.Message}");
        }
    }

    /// <summary>
    /// Runs several gateway calls in order: list instances, create this instance if it is not
    /// listed, read its connection state, then request a QR code unless the state is already
    /// "open". The first failed step stops the chain and its errors are returned.
    /// </summary>
    public async Task<Result<WhatsAppInstanceDto>> ConnectInstanceAsync()
    {
        var instanceName = GetInstanceName();

        _logger.LogInformation("Connecting to WhatsApp instance: {InstanceName}", instanceName);

        try
        {
            // Check if instance exists, create if not
            var instanceResult = await FetchInstanceAsync();
            if (instanceResult.IsFailed)
            {
                return Result.Fail<WhatsAppInstanceDto>(instanceResult.Errors);
            }

            // A successful lookup with a null value means the name is not listed. This is
            // different from a failed lookup, which has already returned above.
            if (instanceResult.Value == null)
            {
                var createResult = await CreateInstanceAsync();
                if (createResult.IsFailed)
                {
                    return Result.Fail<WhatsAppInstanceDto>(createResult.Errors);
                }
            }

            // Get current connection state
            var stateResult = await GetInstanceStateAsync();
            if (stateResult.IsFailed)
            {
                return Result.Fail<WhatsAppInstanceDto>(stateResult.Errors);
            }

            // If already connected, return the instance info
            if (stateResult.Value == "open")
            {
                _logger.LogInformation("Instance {InstanceName} is already connected", instanceName);
                // If the instance was created just now, instanceResult.Value is still null.
                // ConnectedNumber and ProfileName then stay null even though the state is "open".
                return Result.Ok(new WhatsAppInstanceDto(instanceName, null, stateResult.Value, true)
                {
                    ConnectedNumber = ToPhoneNumber(instanceResult.Value?.Owner),
                    ProfileName = instanceResult.Value?.ProfileName
                });
            }

            // Get QR code for connection
            var endpoint = await _endpointResolver.ResolveAsync();
            // The same connect route as GetCodeAsync, but without a number, which is the call that
            // gives the QR image in Base64.
            var connectResult = await GetAsync<ConnectResponseDto>(endpoint, $"instance/connect/{instanceName}");
            if (connectResult.IsSuccess && connectResult.Value != null)
            {
                var qrCode = connectResult.Value.Base64;
                if (!string.IsNullOrEmpty(qrCode))
                {
                    _logger.LogInformation("Retrieved QR code for instance: {InstanceName}", instanceName);
                    return Result.Ok(new WhatsAppInstanceDto(instanceName, qrCode, stateResult.Value, false));
                }
            }

            _logger.LogWarning("Could not retrieve QR code for instance: {InstanceName}", instanceName);
            // Still a success. Callers must tell a missing QR code (QrCode null, connected false)
            // apart from an already-connected instance.
            return Result.Ok(new WhatsAppInstanceDto(instanceName, null, stateResult.Value, false));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception while connecting to instance: {InstanceName}", instanceName);
            return Result.Fail<WhatsAppInstanceDto>($"Failed to connect to instance: {ex.Message}");
        }
    }

    /// <summary>
    /// A failed lookup is passed on as a failure rather than reported as false, so false only means
    /// the listing succeeded without this name.
    /// </summary>
    public async Task<Result<bool>> CheckIfInstanceExistsAsync()
    {
        var result = await FetchInstanceAsync();
        return result.IsFailed ? Result.Fail<bool>(result.Errors) : Result.Ok(result.Value != null);
    }

    /// <summary>
    /// Has three outcomes: failed (the listing could not be fetched), Ok(null) (not listed) and
    /// Ok(instance). Matching uses ordinal, case-sensitive string equality, and the first match
    /// wins if names repeat.
    /// </summary>
    private async Task<Result<InstanceInfoDto?>> FetchInstanceAsync()
    {
        var instanceName = GetInstanceName();
        _logger.LogDebug("Fetching instance: {InstanceName}", instanceName);

        try
        {
            var result = await FetchInstancesAsync();

            if (result.IsSuccess && result.Value != null)
            {
                var instance = result.Value.FirstOrDefault(x => x.InstanceName == instanceName);
                _logger.LogDebug("Instance {InstanceName} exists: {Exists}", instanceName, instance != null);
                return Result.Ok(instance);
            }

            _logger.LogError("Failed to check if instance exists for {InstanceName}, Errors: {Errors}",
                instanceName, string.Join(", ", result.Errors.Select(e => e.Message)));
            return Result.Fail<InstanceInfoDto?>(result.Errors);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception while checking if instance exists: {InstanceName}", instanceName);
            return Result.Fail<InstanceInfoDto?>($"Failed to check instance existence: {ex.Message}");
        }
    }

    /// <summary>
    /// Every instance that the gateway lists.
    /// </summary>
    private async Task<Result<InstanceInfoDto[]>> FetchInstancesAsync()
    {
        // Map only runs the projection on success. A failed GET passes its errors through
        // unchanged. For V2, a null ConnectionStatus becomes an empty string, so such entries
        // never count as connected.
        var endpoint = await _endpointResolver.ResolveAsync();
        // V2 returns flat instance objects that are mapped onto InstanceInfoDto here. V1 wraps
        // each one in an Instance property. Both branches end as the same array, so the lookups
        // that use it do not depend on the version.
        return endpoint.Version == WhatsAppApiVersion.V2
            ? (await GetAsync<FetchInstanceV2Dto[]>(endpoint, "instance/fetchInstances"))
                .Map(items => items.Select(x => new InstanceInfoDto
                {
                    InstanceName = x.Name,
                    Status = x.ConnectionStatus ?? string.Empty,
                    Owner = x.OwnerJid,
                    ProfileName = x.ProfileName
                }).ToArray())
            : (await GetAsync<FetchInstancesResponseDto[]>(endpoint, "instance/fetchInstances"))
                .Map(items => items.Select(x => x.Instance).ToArray());
    }

    /// <summary>
    /// Lists every instance the gateway returns, not just the current tenant's. An entry counts as
    /// connected only when its status is exactly "open", and no QR code is filled in here.
    /// </summary>
    public async Task<Result<List<WhatsAppInstanceDto>>> GetAllInstancesAsync()
    {
        _logger.LogDebug("Fetching all WhatsApp instances");

        try
        {
            var result = await FetchInstancesAsync();
            if (result.IsSuccess && result.Value != null)
            {
                // Owner JIDs become "+"-prefixed numbers through ToPhoneNumber, so an entry with
                // no owner gets a null ConnectedNumber.
                return Result.Ok(result.Value.Select(x =>
                    new WhatsAppInstanceDto(x.InstanceName, null, x.Status, x.Status == "open")
                    {
                        ConnectedNumber = ToPhoneNumber(x.Owner),
                        ProfileName = x.ProfileName
                    }).ToList());
            }

            _logger.LogError("Failed to fetch all instances, Errors: {Errors}",
                string.Join(", ", result.Errors.Select(e => e.Message)));
            return Result.Fail<List<WhatsAppInstanceDto>>(result.Errors);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception while fetching all instances");
            return Result.Fail<List<WhatsAppInstanceDto>>($"Failed to fetch instances: {ex.Message}");
        }
    }

    /// <summary>
    /// Asks the gateway for a pairing code tied to a phone number and returns the raw response DTO
    /// without checking its fields.
    /// </summary>
    public async Task<Result<ConnectResponseDto>> GetCodeAsync(string number)
    {
        var instanceName = GetInstanceName();

        _logger.LogInformation("Getting the pairing code for {PhoneNumber} on instance {InstanceName}",
            MaskPhoneNumber(number), instanceName);

        try
        {
            var endpoint = await _endpointResolver.ResolveAsync();
            // The number is escaped before it goes into the query string. For example, "+5511"
            // becomes "%2B5511", so the "+" is not read as a space.
            var result = await GetAsync<ConnectResponseDto>(endpoint,
                $"instance/connect/{instanceName}?number={Uri.EscapeDataString(number)}");
            if (result.IsFailed)
            {
                _logger.LogError("Failed to get the pairing code on instance {InstanceName}, Errors: {Errors}",
                    instanceName, string.Join(", ", result.Errors.Select(e => e.Message)));
            }

            // On failure, the errors are logged above and the same result is returned unchanged.
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception while getting the pairing code on instance: {InstanceName}", instanceName);
            return Result.Fail<ConnectResponseDto>($"Failed to get the pairing code: {ex.Message}");
        }
    }

    /// <summary>
    /// Sends a DELETE to the logout route. The response body is ignored, so any 2xx status counts
    /// as success.
    /// </summary>
    public async Task<Result> LogoutAsync()
    {
        var instanceName = GetInstanceName();

        _logger.LogInformation("Logging out from WhatsApp instance: {InstanceName}", instanceName);

        try
        {
            var endpoint = await _endpointResolver.ResolveAsync();
            var result = await DeleteAsync<object>(endpoint, $"instance/logout/{instanceName}");
            if (result.IsSuccess)
            {
                _logger.LogInformation("Successfully logged out from instance: {InstanceName}", instanceName);
                return Result.Ok();
            }

            _logger.LogError("Failed to logout from instance {InstanceName}, Errors: {Errors}",
                instanceName, string.Join(", ", result.Errors.Select(e => e.Message)));
            return Result.Fail(result.Errors);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception while logging out from instance: {InstanceName}", instanceName);
            return Result.Fail($"Failed to logout: {ex.Message}");
        }
    }

    private Task<Result<T>> GetAsync<T>(WhatsAppEndpoint endpoint, string path)
    {
        return SendAsync<T>(endpoint, HttpMethod.Get, path, null);
    }

    private Task<Result<TResponse>> PostAsync<TRequest, TResponse>(WhatsAppEndpoint endpoint, string path,
        TRequest requestBody)
    {
        // The DTO is written as UTF-8 JSON with the shared camelCase options. The content then
        // belongs to the request message built in SendAsync.
        var json = JsonSerializer.Serialize(requestBody, _jsonOptions);
        var content = new StringContent(json, Encoding.UTF8, "application/json");

        return SendAsync<TResponse>(endpoint, HttpMethod.Post, path, content);
    }

    private Task<Result<T>> DeleteAsync<T>(WhatsAppEndpoint endpoint, string path)
    {
        return SendAsync<T>(endpoint, HttpMethod.Delete, path, null);
    }

    /// <summary>
    /// This is the single place every request passes through. Network errors and timeouts from
    /// HttpClient are not caught here but reach the try/catch in the public method that made the
    /// call.
    /// </summary>
    private async Task<Result<T>> SendAsync<T>(WhatsAppEndpoint endpoint, HttpMethod method, string path, HttpContent? content)
    {
        // The gateway is per-tenant configurable and user-editable; without a valid absolute
        // base URI, `new Uri(path)` throws a UriFormatException that HttpClient does not wrap.
        if (string.IsNullOrWhiteSpace(endpoint.BaseUri) ||
            !Uri.TryCreate(endpoint.BaseUri.Trim().TrimEnd('/') + "/", UriKind.Absolute, out var baseUri) ||
            (baseUri.Scheme != Uri.UriSchemeHttp && baseUri.Scheme != Uri.UriSchemeHttps))
        {
            var key = endpoint.Version == WhatsAppApiVersion.V2 ? "WhatsApp:V2:BaseUri" : "WhatsApp:BaseUri";
            _logger.LogWarning("The Evolution API {Version} gateway is not configured ({Key} is empty or invalid)",
                endpoint.Version, key);
            return Result.Fail<T>($"The WhatsApp gateway ({endpoint.Version}) is not configured: {key} is empty or invalid");
        }

        using var requestMessage = new HttpRequestMessage(method, new Uri(baseUri, path));
        // Every request carries the endpoint's key in an "apiKey" header, and any previous content
        // is replaced by the given content or null.
        requestMessage.Headers.Add("apiKey", endpoint.ApiKey);
        requestMessage.Content = content;

        // The response is disposed only after ProcessResponseAsync has finished reading its body.
        using var response = await _httpClient.SendAsync(requestMessage);
        return await ProcessResponseAsync<T>(response);
    }

    /// <summary>
    /// Reads the body before checking the status so a failed request can include the gateway's
    /// response text in both the log and the error message.
    /// </summary>
    private async Task<Result<T>> ProcessResponseAsync<T>(HttpResponseMessage response)
    {
        var responseContent = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            _logger.LogError("API request failed with status {StatusCode}: {Response}",
                response.StatusCode, responseContent);
            return Result.Fail<T>($"API request failed: {response.StatusCode} - {responseContent}");
        }

        try
        {
            // Callers that ask for object never parse the body. An empty body also skips parsing
            // and succeeds with a placeholder value.
            if (typeof(T) == typeof(object) || string.IsNullOrEmpty(responseContent))
            {
                return Result.Ok((T)new object());
            }

            // A body of JSON null deserializes to null and is reported as a failure rather than as
            // Ok(null).
            var result = JsonSerializer.Deserialize<T>(responseContent, _jsonOptions);
            return result != null
                ? Result.Ok(result)
                : Result.Fail<T>("Failed to deserialize response");
        }
        catch (JsonException ex)
        {
            // Only JsonException is handled here. Any other exception goes up to the calling
            // public method.
            _logger.LogError(ex, "Failed to deserialize API response: {Response}", responseContent);
            return Result.Fail<T>($"Failed to parse API response: {ex.Message}");
        }
    }

    /// <summary>
    /// Converts a WhatsApp JID ("5585...@s.whatsapp.net", "5585...:42@s.whatsapp.net" for
    /// multi-device) into a "+"-prefixed phone number.
    /// </summary>
    private static string? ToPhoneNumber(string? jid)
    {
        // Missing or blank JIDs give null, so callers can assign the result straight to an
        // optional field.
        if (string.IsNullOrWhiteSpace(jid))
        {
            return null;
        }

        var user = jid.Split('@')[0].Split(':')[0];
        return string.IsNullOrWhiteSpace(user) ? null : $"+{user}";
    }

    /// <summary>
    /// Only the first two and last two characters stay visible. For example, "5585999" becomes
    /// "55****99", "1234" becomes "12****34", and anything shorter than four characters becomes
    /// "****".
    /// </summary>
    private static string MaskPhoneNumber(string phoneNumber)
    {
        if (string.IsNullOrEmpty(phoneNumber) || phoneNumber.Length < 4)
        {
            return "****";
        }

        return phoneNumber[..2] + "****" + phoneNumber[Math.Max(2, phoneNumber.Length - 2)..];
    }
}
