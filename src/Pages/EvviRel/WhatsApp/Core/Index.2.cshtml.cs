using System;
using System.Threading.Tasks;
using EvviRel.WhatsApp.Core.Models;
using EvviRel.WhatsApp.Core.Services;
using FluentResults;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Logging;

namespace EvviRel.WhatsApp.Core.Pages.EvviRel.WhatsApp.Core;

/// <summary>
/// Page model for WhatsApp Core Index page
/// </summary>
[Authorize]
public class IndexModel : PageModel
{
    private readonly IWhatsAppService _whatsAppService;
    private readonly ILogger<IndexModel> _logger;

    public IndexModel(IWhatsAppService whatsAppService, ILogger<IndexModel> logger)
    {
        _whatsAppService = whatsAppService;
        _logger = logger;
    }

    /// <summary>
    /// WhatsApp instance information bound to the view
    /// </summary>
    [BindProperty]
    public WhatsAppInstanceDto? Instance { get; set; }

    /// <summary>
    /// Indicates if there was an error loading instance data
    /// </summary>
    [BindProperty]
    public bool HasError { get; set; }

    /// <summary>
    /// Error message to display if HasError is true
    /// </summary>
    [BindProperty]
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Handles GET requests and loads WhatsApp instance data
    /// </summary>
    public async Task OnGetAsync()
    {
        await LoadInstanceDataAsync();
    }

    /// <summary>
    /// Handles AJAX refresh requests to get updated instance data
    /// </summary>
    public async Task<IActionResult> OnGetRefreshAsync()
    {
        await LoadInstanceDataAsync();
        // success and hasError always carry opposite values; data can be null when loading failed.
        return new JsonResult(new
        {
            success = !HasError,
            data = Instance,
            hasError = HasError,
            errorMessage = ErrorMessage
        });
    }

    /// <summary>
    /// Handles logout requests via AJAX
    /// </summary>
    public async Task<IActionResult> OnPostLogoutAsync()
    {
        try
        {
            var result = await _whatsAppService.LogoutAsync();
            
            if (result.IsSuccess)
            {
                _logger.LogInformation("WhatsApp instance logged out successfully");
                return new JsonResult(new { success = true });
            }

            // Joins every error into one comma-separated string for the client, e.g. "Connection
            // failed, Timeout".
            var errorMessage = string.Join(", ", result.Errors);
            _logger.LogWarning("Failed to logout WhatsApp instance: {ErrorMessage}", errorMessage);
            
            return new JsonResult(new 
            { 
                success = false, 
                errorMessage = errorMessage 
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception occurred while logging out WhatsApp instance");
            
            // A fixed text is returned here so exception details are not sent to the browser.
            return new JsonResult(new 
            { 
                success = false, 
                errorMessage = "An unexpected error occurred during logout" 
            });
        }
    }

    /// <summary>
    /// Loads WhatsApp instance data and handles errors
    /// </summary>
    private async Task LoadInstanceDataAsync()
    {
        // Instance is not cleared here, so a value bound earlier can survive a failed reload; only
        // the error fields are reset.
        try
        {
            // Reset error state
            HasError = false;
            ErrorMessage = null;

            // Check if instance exists first
            var existsResult = await _whatsAppService.CheckIfInstanceExistsAsync();
            
            if (existsResult.IsFailed)
            {
                HasError = true;
                ErrorMessage = string.Join(", ", existsResult.Errors);
                _logger.LogWarning("Failed to check if WhatsApp instance exists: {ErrorMessage}", ErrorMessage);
                return;
            }

            // A missing instance is only logged; the connect call below runs either way and is
            // relied on to create it.
            if (!existsResult.Value)
            {
                _logger.LogInformation("WhatsApp instance does not exist, attempting to create and connect");
            }

            // Get instance data (this will create and connect if it doesn't exist)
            var connectResult = await _whatsAppService.ConnectInstanceAsync();

            if (connectResult.IsSuccess)
            {
                Instance = connectResult.Value;
                _logger.LogDebug("Successfully loaded WhatsApp instance data. IsOpen: {IsOpen}, HasQrCode: {HasQrCode}", 
                    Instance.IsOpen, !string.IsNullOrEmpty(Instance.QrCode));
            }
            else
            {
                HasError = true;
                ErrorMessage = string.Join(", ", connectResult.Errors);
                _logger.LogWarning("Failed to connect to WhatsApp instance: {ErrorMessage}", ErrorMessage);
            }
        }
        catch (Exception ex)
        {
            HasError = true;
            ErrorMessage = "An unexpected error occurred while loading WhatsApp instance data";
            _logger.LogError(ex, "Exception occurred while loading WhatsApp instance data");
        }
    }
}
