// Stand-in for ABP's Volo.Abp.AspNetCore.Mvc.UI package (not served here): only the members that
// EvviRel.WhatsApp.Core calls. The module adds Razor Pages, runs the IMvcBuilder actions that
// modules PreConfigure, and applies the assembly resources of
// AbpMvcDataAnnotationsLocalizationOptions to MVC's data-annotation localization.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.AspNetCore.Mvc.Localization;
using Volo.Abp.Localization;
using Volo.Abp.Modularity;

namespace Volo.Abp.AspNetCore.Mvc.UI
{
    [DependsOn(typeof(AbpLocalizationModule))]
    public class AbpAspNetCoreMvcUiModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            var localizationOptions = context.Services.ExecutePreConfiguredActions<AbpMvcDataAnnotationsLocalizationOptions>();
            var mvcBuilder = context.Services.AddRazorPages()
                .AddDataAnnotationsLocalization(options =>
                {
                    options.DataAnnotationLocalizerProvider = (type, factory) =>
                        factory.Create(localizationOptions.AssemblyResources.GetValueOrDefault(type.Assembly) ?? type);
                });
            context.Services.ExecutePreConfiguredActions(mvcBuilder);
        }
    }
}

namespace Volo.Abp.AspNetCore.Mvc.UI.RazorPages
{
    public abstract class AbpPageModel : PageModel
    {
    }
}

namespace Volo.Abp.AspNetCore.Mvc.Localization
{
    public class AbpMvcDataAnnotationsLocalizationOptions
    {
        public Dictionary<Assembly, Type> AssemblyResources { get; } = new();

        /// <summary>
        /// Data-annotation messages of types in the assembly resolve through the resource.
        /// </summary>
        public void AddAssemblyResource(Type resourceType, params Assembly[] assemblies)
        {
            foreach (var assembly in assemblies)
            {
                AssemblyResources[assembly] = resourceType;
            }
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AbpMvcBuilderExtensions
    {
        public static void AddApplicationPartIfNotExists(this IMvcBuilder mvcBuilder, Assembly assembly)
        {
            if (mvcBuilder.PartManager.ApplicationParts.OfType<AssemblyPart>().All(part => part.Assembly != assembly))
            {
                mvcBuilder.AddApplicationPart(assembly);
            }
        }
    }
}
