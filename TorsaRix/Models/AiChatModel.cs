/*
 * Request and response shapes for an AI chat call that carry prompt, model and reply text.
 */
namespace TorsaRix.Models;

public sealed class AiChatRequest
{
    public string? Prompt { get; set; }
    public string? Model { get; set; }
    public string? DrinkRecommendationUserMessage { get; set; }
}

public sealed class AiChatResponse
{
    public string? Text { get; set; }
}
