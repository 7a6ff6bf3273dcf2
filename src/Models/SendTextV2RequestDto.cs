/*
 * Flat JSON text-message body: number and text sit at top level beside delay and linkPreview,
 * which default to 0 and false.
 */
using System.Text.Json.Serialization;

namespace EvviRel.WhatsApp.Core.Models;

public class SendTextV2RequestDto
{
    [JsonPropertyName("number")]
    public string Number { get; set; } = string.Empty;

    [JsonPropertyName("text")]
    public string Text { get; set; } = string.Empty;

    [JsonPropertyName("delay")]
    public int Delay { get; set; }

    [JsonPropertyName("linkPreview")]
    public bool LinkPreview { get; set; }
}
