/*
 * Resume improvement bodies; the request's only member defaults to null, so it can be built
 * without arguments.
 */
using System.Text.Json.Serialization;

namespace Seltefen.Api.Dto;

internal sealed record ResumeImproveRequestDto(
    [property: JsonPropertyName("extra_instructions")] string? ExtraInstructions = null);

/// <summary>
/// Returns the original and improved text side by side, plus usage counts and the generation id.
/// </summary>
internal sealed record ResumeImproveResponseDto(
    [property: JsonPropertyName("original_md")]    string OriginalMd,
    [property: JsonPropertyName("improved_md")]    string ImprovedMd,
    [property: JsonPropertyName("tokens_used")]    int TokensUsed,
    [property: JsonPropertyName("credits_remaining")] int CreditsRemaining,
    [property: JsonPropertyName("generation_id")]  long GenerationId);
