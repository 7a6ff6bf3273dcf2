/*
 * Enumerates two API versions with explicit values 1 and 2.
 */
namespace EvviRel.WhatsApp.Core.Options;

public enum WhatsAppApiVersion
{
    V1 = 1,
    V2 = 2
}
