// Stand-in for ABP's Volo.Abp.MultiTenancy package (not served here): only the members that
// EvviRel.WhatsApp.Core calls. It resolves no tenant, so a host without tenants uses the
// module's default instance name.
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;

namespace Volo.Abp.MultiTenancy;

public class AbpMultiTenancyModule : AbpModule
{
}

public interface ICurrentTenant
{
    string? Name { get; }
}

public class CurrentTenant : ICurrentTenant, ITransientDependency
{
    public string? Name => null;
}
