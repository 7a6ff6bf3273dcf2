using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using EvviRel.WhatsApp.Core.Options;
using EvviRel.WhatsApp.Core.Services;

namespace EvviRel.WhatsApp.Core
{
    /// <summary>
    /// Extension methods for configuring WhatsApp services in the dependency injection container
    /// </summary>
    public static class WhatsAppServiceCollectionExtensions
    {
        /// <summary>
        /// Adds WhatsApp services to the service collection with configuration action
        /// </summary>
        /// <param name="services">The service collection</param>
        /// <param name="configureOptions">Action to configure WhatsApp options</param>
        /// <returns>The service collection for chaining</returns>
        public static IServiceCollection AddWhatsApp(this IServiceCollection services, Action<WhatsAppOptions> configureOptions)
        {
            // Rejects a null delegate up front, before anything is registered.
            if (configureOptions == null)
                throw new ArgumentNullException(nameof(configureOptions));

            // Configure options
            services.Configure(configureOptions);

            // Register HTTP client for Evolution API
            services.AddHttpClient<EvolutionApiHttpService>((serviceProvider, client) =>
            {
                // Options are read when each client is created, so TimeoutSeconds must be
                // positive; zero or negative makes setting HttpClient.Timeout throw.
                var options = serviceProvider.GetRequiredService<Microsoft.Extensions.Options.IOptions<WhatsAppOptions>>().Value;
                client.Timeout = TimeSpan.FromSeconds(options.TimeoutSeconds);
            });

            // Register endpoint resolver and WhatsApp service
            services.TryAddTransient<IWhatsAppEndpointResolver, WhatsAppEndpointResolver>();
            // Unlike the resolver, this uses AddTransient, so calling AddWhatsApp twice registers
            // the service twice and the last one wins.
            services.AddTransient<IWhatsAppService, WhatsAppService>();

            return services;
        }

        /// <summary>
        /// Adds WhatsApp services to the service collection with configuration from appsettings.json
        /// </summary>
        /// <param name="services">The service collection</param>
        /// <param name="configuration">The configuration instance</param>
        /// <returns>The service collection for chaining</returns>
        public static IServiceCollection AddWhatsApp(this IServiceCollection services, IConfiguration configuration)
        {
            return services.AddWhatsApp(options =>
            {
                // Binds from the root of the given configuration, so callers pass the section that
                // holds the options.
                configuration.Bind(options);
            });
        }
    }
}
