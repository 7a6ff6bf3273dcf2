/*
 * Contract for asynchronously picking the endpoint to call, without parameters.
 */
using System.Threading.Tasks;
using EvviRel.WhatsApp.Core.Options;

namespace EvviRel.WhatsApp.Core.Services;

public interface IWhatsAppEndpointResolver
{
    Task<WhatsAppEndpoint> ResolveAsync();
}
