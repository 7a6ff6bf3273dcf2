/*
 * Razor Page model for signed-in users that shows and drives a WhatsApp connection through
 * IWhatsAppService. The first GET connects or reuses the instance and loads the full instance
 * listing for rendering. The page script then calls the Refresh, code and logout handlers, each
 * answering with JSON that carries a success flag. Service failures surface as the first error
 * message of the result, and any exception is caught and turned into the same error shape instead
 * of propagating.
 */
using EvviRel.WhatsApp.Core.Localization;
using EvviRel.WhatsApp.Core.Models;
using EvviRel.WhatsApp.Core.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.AspNetCore.Mvc.UI.RazorPages;

namespace EvviRel.WhatsApp.Core.Pages.EvviRel.WhatsApp.Core;

[Authorize]
public class IndexModel : AbpPageModel
{
    /// <summary>
    /// Besides the page text, this localizer translates service error messages, which are used as
    /// resource keys.
    /// </summary>
    public IStringLocalizer<EvviRelWhatsAppCoreResource> L { get; set; }
    private readonly IWhatsAppService _whatsAppService;

    public IndexModel(
        IStringLocalizer<EvviRelWhatsAppCoreResource> l,
        IWhatsAppService whatsAppService)
    {
        L = l;
        _whatsAppService = whatsAppService;
    }

    public CreateInstanceRequestDto Input { get; set; } = new();

    public string InstanceName { get; set; } = string.Empty;
    public string QrCodeUrl { get; set; } = string.Empty;
    public string PairingCode { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public WhatsAppInstanceDto? Instance { get; set; }
    public bool HasError { get; set; }
    public string ErrorMessage { get; set; } = string.Empty;
    public List<WhatsAppInstanceDto> Instances { get; set; } = new();
    public List<WhatsAppInstanceDto> AllInstances { get; set; } = new();

    public async Task<IActionResult> OnGetAsync()
    {
        try
        {
            // Get or create default instance
            var result = await _whatsAppService.ConnectInstanceAsync();
            if (result.IsFailed)
            {
                HasError = true;
                // If no resource entry matches the message, the localizer returns the key itself,
                // so the raw service text is still shown.
                ErrorMessage = L[result.Errors.First().Message];
                return Page();
            }

            Instance = result.Value;
            var allInstances = await _whatsAppService.GetAllInstancesAsync();
            // A failed listing is not treated as an error. FluentResults gives null from
            // ValueOrDefault on failure, so the page just shows an empty list.
            AllInstances = allInstances.ValueOrDefault ?? new();
            return Page();
        }
        catch (Exception ex)
        {
            HasError = true;
            // Exception text is shown as is, without localization.
            ErrorMessage = ex.Message;
            return Page();
        }
    }

    /// <summary>
    /// The page script calls this without an instanceName; the service acts on the tenant's session.
    /// </summary>
    public async Task<IActionResult> OnGetRefreshAsync(string? instanceName = null)
    {
        try
        {
            var result = await _whatsAppService.ConnectInstanceAsync();
            if (result.IsFailed)
            {
                // Unlike the page load and the code handler, this message goes out unlocalized.
                return new JsonResult(new { success = false, errorMessage = result.Errors.First().Message });
            }
            var instance = result.Value;
            var allInstances = await _whatsAppService.GetAllInstancesAsync();
            if (allInstances.IsFailed)
            {
                return new JsonResult(new { success = false, errorMessage = allInstances.Errors.First().Message });
            }
            // Replaces the status result with the matching entry from the full listing, so the
            // JSON carries the listing's fields; if no InstanceName matches, the status result is returned
            // unchanged.
            foreach (var instanceItem in allInstances.Value!)
            {
                if (instanceItem.InstanceName == instance.InstanceName)
                {
                    instance = instanceItem;
                    break;
                }
            }
            
            // hasError is sent alongside success so the script gets an explicit false.
            return new JsonResult(new { success = true, instance, hasError = false });
        }
        catch (Exception ex)
        {
            return new JsonResult(new { success = false, errorMessage = ex.Message });
        }
    }

    public async Task<IActionResult> OnPostGetBarCodeOrParingCodeAsync(string number)
    {
        try
        {
            // Truncate number to maximum 12 characters
            var truncatedNumber = number?.Length > 12 ? number.Substring(0, 12) : number ?? string.Empty;

            // Get or create default instance
            var result = await _whatsAppService.GetCodeAsync(truncatedNumber);
            if (result.IsFailed)
            {
                // .Value puts the plain translated string in the JSON rather than the
                // LocalizedString object.
                return new JsonResult(new { success = false, errorMessage = L[result.Errors.First().Message].Value });
            }
            return new JsonResult(new { success = true, result = result.Value });
        }
        catch (Exception ex)
        {
            return new JsonResult(new { success = false, errorMessage = ex.Message });
        }
    }

    public async Task<IActionResult> OnPostLogoutAsync(string? instanceName = null)
    {
        try
        {
            var result = await _whatsAppService.LogoutAsync();
            if (result.IsFailed)
            {
                // This handler uses the key "error", not "errorMessage" as the others do, so the
                // script must read that name.
                return new JsonResult(new { success = false, error = result.Errors.First().Message });
            }
            return new JsonResult(new { success = true });
        }
        catch (Exception ex)
        {
            return new JsonResult(new { success = false, error = ex.Message });
        }
    }
}
