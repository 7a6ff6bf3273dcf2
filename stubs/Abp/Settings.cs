// Stand-in for ABP's Volo.Abp.Settings package (not served here): only the members that
// EvviRel.WhatsApp.Core calls. A setting's value is the configuration value "Settings:{name}"
// when set, else its definition's default value.
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;

namespace Volo.Abp.Settings;

public class AbpSettingsModule : AbpModule
{
}

public class SettingDefinition
{
    public SettingDefinition(
        string name,
        string? defaultValue = null,
        bool isEncrypted = false,
        bool isVisibleToClients = false,
        bool isInherited = true)
    {
        // Encryption, client visibility and inheritance have no use where values come only from
        // configuration, so they are taken and not kept.
        Name = name;
        DefaultValue = defaultValue;
    }

    public string Name { get; }
    public string? DefaultValue { get; }
}

public interface ISettingDefinitionContext
{
    void Add(SettingDefinition definition);
}

public interface ISettingDefinitionProvider
{
    void Define(ISettingDefinitionContext context);
}

/// <summary>
/// Providers are found through the container: Volo.Abp.Core's convention registers them as
/// ISettingDefinitionProvider.
/// </summary>
public abstract class SettingDefinitionProvider : ISettingDefinitionProvider, ITransientDependency
{
    public abstract void Define(ISettingDefinitionContext context);
}

public interface ISettingProvider
{
    Task<string?> GetOrNullAsync(string name);
}

public class SettingProvider : ISettingProvider, ISettingDefinitionContext, ITransientDependency
{
    private readonly IConfiguration _configuration;
    private readonly Dictionary<string, SettingDefinition> _definitions = new();

    public SettingProvider(IConfiguration configuration, IEnumerable<ISettingDefinitionProvider> providers)
    {
        _configuration = configuration;
        foreach (var provider in providers)
        {
            provider.Define(this);
        }
    }

    void ISettingDefinitionContext.Add(SettingDefinition definition)
    {
        _definitions[definition.Name] = definition;
    }

    public Task<string?> GetOrNullAsync(string name)
    {
        var value = _configuration[$"Settings:{name}"];
        return Task.FromResult(value ?? _definitions.GetValueOrDefault(name)?.DefaultValue);
    }
}
