/*
 * Registers the EvviRel.WhatsApp.ApiVersion setting, defaulting to the name of
 * WhatsAppApiVersion.V1, visible to clients and inherited down the setting provider levels.
 */
using EvviRel.WhatsApp.Core.Options;
using Volo.Abp.Settings;

namespace EvviRel.WhatsApp.Core.Settings;

public class WhatsAppSettingDefinitionProvider : SettingDefinitionProvider
{
    public override void Define(ISettingDefinitionContext context)
    {
        context.Add(
            new SettingDefinition(
            name: "EvviRel.WhatsApp.ApiVersion",
            defaultValue: WhatsAppApiVersion.V1.ToString(), 
            isEncrypted: false,
            isVisibleToClients: true,
            isInherited: true)
      );
    }
}
