// Stand-in for ABP's Volo.Abp.Localization package (not served here): only the members that
// EvviRel.WhatsApp.Core and the example host call. A resource's texts are read from
// "{virtual path}/{culture}.json" ({"culture": "en", "texts": {key: text}}) through the virtual
// file sets; the default culture's file answers when the current culture has none, and a missing
// text answers its key, marked as not found.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Volo.Abp.Modularity;
using Volo.Abp.VirtualFileSystem;

namespace Volo.Abp.Localization;

/// <summary>
/// In ABP, a culture such as "pt-BR" falls back to its parent "pt" before the default culture. This
/// stub skips the parent culture: GetTexts layers only the exact current UI culture over the
/// default culture.
/// </summary>
[DependsOn(typeof(AbpVirtualFileSystemModule))]
public class AbpLocalizationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.Replace(ServiceDescriptor.Singleton<IStringLocalizerFactory, AbpStringLocalizerFactory>());
        context.Services.TryAddTransient(typeof(IStringLocalizer<>), typeof(StringLocalizer<>));
    }
}

[AttributeUsage(AttributeTargets.Class)]
public class LocalizationResourceNameAttribute : Attribute
{
    public LocalizationResourceNameAttribute(string name)
    {
        Name = name;
    }

    public string Name { get; }
}

public class AbpLocalizationOptions
{
    public LocalizationResourceDictionary Resources { get; } = new();
}

public class LocalizationResourceDictionary : Dictionary<Type, LocalizationResource>
{
    public LocalizationResource Add<TResource>(string defaultCultureName)
    {
        var resource = new LocalizationResource(typeof(TResource), defaultCultureName);
        this[typeof(TResource)] = resource;
        return resource;
    }
}

public class LocalizationResource
{
    public LocalizationResource(Type resourceType, string defaultCultureName)
    {
        ResourceType = resourceType;
        DefaultCultureName = defaultCultureName;
    }

    public Type ResourceType { get; }
    public string DefaultCultureName { get; }
    public List<string> VirtualJsonPaths { get; } = new();

    public LocalizationResource AddVirtualJson(string virtualPath)
    {
        VirtualJsonPaths.Add(virtualPath.TrimEnd('/'));
        return this;
    }
}

public class AbpStringLocalizerFactory : IStringLocalizerFactory
{
    private readonly AbpLocalizationOptions _localizationOptions;
    private readonly AbpVirtualFileSystemOptions _virtualFileSystemOptions;
    private readonly ConcurrentDictionary<(Type, string), IReadOnlyDictionary<string, string>> _texts = new();

    public AbpStringLocalizerFactory(
        IOptions<AbpLocalizationOptions> localizationOptions,
        IOptions<AbpVirtualFileSystemOptions> virtualFileSystemOptions)
    {
        _localizationOptions = localizationOptions.Value;
        _virtualFileSystemOptions = virtualFileSystemOptions.Value;
    }

    public IStringLocalizer Create(Type resourceSource)
    {
        return new AbpStringLocalizer(this, _localizationOptions.Resources.GetValueOrDefault(resourceSource));
    }

    public IStringLocalizer Create(string baseName, string location)
    {
        return new AbpStringLocalizer(this, null);
    }

    /// <summary>
    /// The current UI culture's texts over the default culture's.
    /// </summary>
    internal IReadOnlyDictionary<string, string> GetTexts(LocalizationResource? resource)
    {
        if (resource == null)
        {
            return new Dictionary<string, string>();
        }

        var texts = new Dictionary<string, string>(ReadTexts(resource, resource.DefaultCultureName));
        foreach (var (key, text) in ReadTexts(resource, CultureInfo.CurrentUICulture.Name))
        {
            texts[key] = text;
        }

        return texts;
    }

    private IReadOnlyDictionary<string, string> ReadTexts(LocalizationResource resource, string cultureName)
    {
        return _texts.GetOrAdd((resource.ResourceType, cultureName), _ =>
        {
            var texts = new Dictionary<string, string>();
            foreach (var path in resource.VirtualJsonPaths)
            {
                var file = _virtualFileSystemOptions.FileSets.FindFile($"{path}/{cultureName}.json");
                if (file == null)
                {
                    continue;
                }

                using var stream = file.CreateReadStream();
                using var json = JsonDocument.Parse(stream);
                foreach (var text in json.RootElement.GetProperty("texts").EnumerateObject())
                {
                    texts[text.Name] = text.Value.GetString() ?? string.Empty;
                }
            }

            return texts;
        });
    }
}

public class AbpStringLocalizer : IStringLocalizer
{
    private readonly AbpStringLocalizerFactory _factory;
    private readonly LocalizationResource? _resource;

    public AbpStringLocalizer(AbpStringLocalizerFactory factory, LocalizationResource? resource)
    {
        _factory = factory;
        _resource = resource;
    }

    public LocalizedString this[string name]
    {
        get
        {
            var found = _factory.GetTexts(_resource).TryGetValue(name, out var text);
            return new LocalizedString(name, found ? text! : name, resourceNotFound: !found);
        }
    }

    public LocalizedString this[string name, params object[] arguments]
    {
        get
        {
            var localized = this[name];
            return new LocalizedString(name, string.Format(localized.Value, arguments), localized.ResourceNotFound);
        }
    }

    /// <summary>
    /// includeParentCultures is ignored, and the list is always the merged texts of the current and
    /// default cultures. ABP's localizer uses the flag.
    /// </summary>
    public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures)
    {
        return _factory.GetTexts(_resource).Select(text => new LocalizedString(text.Key, text.Value));
    }
}
