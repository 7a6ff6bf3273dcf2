using Volo.Abp.Localization;

namespace EvviRel.WhatsApp.Core.Localization;

/// <summary>
/// Localization resource for EvviRel.WhatsApp.Core module
/// </summary>
[LocalizationResourceName("EvviRelWhatsAppCore")]
public class EvviRelWhatsAppCoreResource
{
}
