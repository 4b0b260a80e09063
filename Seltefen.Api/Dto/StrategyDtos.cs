/*
 * Records that give the JSON wire shape of strategies: each JsonPropertyName attribute binds a
 * snake_case key to a positional record property, a list response wraps strategy items, and each
 * strategy carries its own list of search sources.
 */
using System.Text.Json.Serialization;

namespace Seltefen.Api.Dto;

internal sealed record StrategyListResponse(
    [property: JsonPropertyName("items")] List<StrategyDto> Items);

/// <summary>
/// The nullable members accept a JSON null, but the non-nullable value types such as DailyLimit and
/// IsFrozen do not, and System.Text.Json raises a JsonException when it meets null for them.
/// </summary>
internal sealed record StrategyDto(
    [property: JsonPropertyName("id")] long Id,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("is_enabled")] bool IsEnabled,
    [property: JsonPropertyName("start_mode")] string StartMode,
    [property: JsonPropertyName("seed_completed_at")] DateTimeOffset? SeedCompletedAt,
    [property: JsonPropertyName("intensity")] string Intensity,
    [property: JsonPropertyName("daily_limit")] int DailyLimit,
    [property: JsonPropertyName("letter_mode")] string LetterMode,
    [property: JsonPropertyName("static_letter")] string? StaticLetter,
    [property: JsonPropertyName("relevance_mode")] string RelevanceMode,
    [property: JsonPropertyName("ai_resume_select")] bool AiResumeSelect,
    [property: JsonPropertyName("fallback_resume_id")] long? FallbackResumeId,
    [property: JsonPropertyName("paused_reason")] string? PausedReason,
    [property: JsonPropertyName("paid_until")] DateTimeOffset? PaidUntil,
    [property: JsonPropertyName("is_frozen")] bool IsFrozen,
    [property: JsonPropertyName("sources")] List<SearchSourceDto> Sources,
    [property: JsonPropertyName("created_at")] DateTimeOffset CreatedAt,
    [property: JsonPropertyName("updated_at")] DateTimeOffset UpdatedAt);

/// <summary>
/// Body for a search source; under default serializer options, a null ResumeId is still written, as
/// resume_id: null.
/// </summary>
internal sealed record SearchSourceRequest(
    [property: JsonPropertyName("url")] string Url,
    [property: JsonPropertyName("resume_id")] long? ResumeId);
