/*
 * An ABP module that makes this assembly's embedded files visible through the virtual file system
 * and registers the English localization resource, read from the JSON files under
 * /Localization/EvviRelWhatsAppCore. It also binds data-annotation messages to that resource and
 * adds the assembly as an MVC application part so its Razor Pages and controllers are discovered.
 * The PreConfigure calls run before any module's ConfigureServices, which is why the MVC and
 * annotation hooks sit there.
 */
using EvviRel.WhatsApp.Core.Localization;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc.Localization;
using Volo.Abp.AspNetCore.Mvc.UI;
using Volo.Abp.Localization;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Settings;
using Volo.Abp.VirtualFileSystem;

namespace EvviRel.WhatsApp.Core;

[DependsOn(
    typeof(AbpVirtualFileSystemModule),
    typeof(AbpLocalizationModule),
    typeof(AbpAspNetCoreMvcUiModule),
    typeof(AbpMultiTenancyModule),
    typeof(AbpSettingsModule)
)]
public class EvviRelWhatsAppCoreModule : AbpModule
{
    public override void PreConfigureServices(ServiceConfigurationContext context)
    {
        Configure<AbpVirtualFileSystemOptions>(options =>
        {
            options.FileSets.AddEmbedded<EvviRelWhatsAppCoreModule>();
        });

        // Lets data-annotation messages in this assembly resolve through
        // EvviRelWhatsAppCoreResource.
        PreConfigure<AbpMvcDataAnnotationsLocalizationOptions>(options =>
        {
            options.AddAssemblyResource(
                typeof(EvviRelWhatsAppCoreResource),
                typeof(EvviRelWhatsAppCoreModule).Assembly
            );
        });
        PreConfigure<IMvcBuilder>(mvcBuilder =>
        {
            // The IfNotExists form leaves the assembly registered once even when another module
            // adds it too.
            mvcBuilder.AddApplicationPartIfNotExists(typeof(EvviRelWhatsAppCoreModule).Assembly);
        });

    }

    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        Configure<AbpVirtualFileSystemOptions>(options =>
        {
            options.FileSets.AddEmbedded<EvviRelWhatsAppCoreModule>();
        });

        Configure<AbpLocalizationOptions>(options =>
        {
            // Passing "en" makes English the resource's default culture, and AddVirtualJson loads
            // the culture files from the embedded set registered above, so this path must match
            // the embedded folder.
            options.Resources
                .Add<EvviRelWhatsAppCoreResource>("en")
                .AddVirtualJson("/Localization/EvviRelWhatsAppCore");
        });
    }

    public override void OnApplicationInitialization(
        ApplicationInitializationContext context)
    {
    }
}
