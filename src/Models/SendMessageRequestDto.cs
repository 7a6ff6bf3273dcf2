using System.Text.Json.Serialization;

namespace EvviRel.WhatsApp.Core.Models;

/// <summary>
/// Request DTO for sending text messages
/// </summary>
public class SendMessageRequestDto
{
    /// <summary>
    /// Phone number to send message to
    /// </summary>
    [JsonPropertyName("number")]
    public string Number { get; set; } = string.Empty;

    /// <summary>
    /// Text content of the message
    /// </summary>
    [JsonPropertyName("textMessage")]
    public TextMessageDto TextMessage { get; set; } = new();

    /// <summary>
    /// Message options
    /// </summary>
    [JsonPropertyName("options")]
    public MessageOptionsDto Options { get; set; } = new();
}

/// <summary>
/// Text message DTO
/// </summary>
public class TextMessageDto
{
    /// <summary>
    /// The message text sits nested under "textMessage", not at the top level.
    /// </summary>
    [JsonPropertyName("text")]
    public string Text { get; set; } = string.Empty;
}

/// <summary>
/// Message options DTO
/// </summary>
public class MessageOptionsDto
{
    /// <summary>
    /// Serialized as "presence"; defaults to "composing".
    /// </summary>
    [JsonPropertyName("presence")]
    public string Presence { get; set; } = "composing";
    /// <summary>
    /// Serialized as "delay"; zero by default.
    /// </summary>
    [JsonPropertyName("delay")]
    public int Delay { get; set; } = 0;
    /// <summary>
    /// Whether to show link preview
    /// </summary>
    [JsonPropertyName("linkPreview")]
    public bool LinkPreview { get; set; } = false;
}
