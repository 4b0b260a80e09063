/*
 * Positional records that System.Text.Json binds to snake_case JSON property names through the
 * attributes on each parameter. Strategy creation, vacancy batch checks with their per-vacancy
 * decisions, and seed-ignore lists each get their own shape.
 */
using System.Text.Json.Serialization;

namespace Seltefen.Api.Dto;

/// <summary>
/// Absent JSON properties reach the constructor as defaults, so a missing string arrives as null
/// despite its non-nullable type. Only FallbackResumeId is declared nullable.
/// </summary>
internal sealed record StrategyCreateRequest(
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("start_mode")] string StartMode,
    [property: JsonPropertyName("intensity")] string Intensity,
    [property: JsonPropertyName("daily_limit")] int DailyLimit,
    [property: JsonPropertyName("letter_mode")] string LetterMode,
    [property: JsonPropertyName("static_letter")] string StaticLetter,
    [property: JsonPropertyName("relevance_mode")] string RelevanceMode,
    [property: JsonPropertyName("ai_resume_select")] bool AiResumeSelect,
    [property: JsonPropertyName("fallback_resume_id")] long? FallbackResumeId,
    [property: JsonPropertyName("sources")] List<SearchSourceRequest> Sources);

/// <summary>
/// Url is the only field here declared optional.
/// </summary>
internal sealed record VacancyMetaInDto(
    [property: JsonPropertyName("vacancy_id")] string VacancyId,
    [property: JsonPropertyName("title")] string Title,
    [property: JsonPropertyName("employer")] string Employer,
    [property: JsonPropertyName("url")] string? Url);

internal sealed record VacancyCheckBatchRequest(
    [property: JsonPropertyName("strategy_id")] long StrategyId,
    [property: JsonPropertyName("vacancies")] List<VacancyMetaInDto> Vacancies);

/// <summary>
/// Action and Reason are plain strings, so this type accepts any value. A null ResumeId
/// deserializes without error.
/// </summary>
internal sealed record VacancyDecisionDto(
    [property: JsonPropertyName("vacancy_id")] string VacancyId,
    [property: JsonPropertyName("action")] string Action,
    [property: JsonPropertyName("resume_id")] long? ResumeId,
    [property: JsonPropertyName("reason")] string Reason);

internal sealed record VacancyCheckBatchResponse(
    [property: JsonPropertyName("daily_limit_remaining")] int DailyLimitRemaining,
    [property: JsonPropertyName("actions")] List<VacancyDecisionDto> Actions);

/// <summary>
/// This request carries bare vacancy ids, with none of the title, employer or url metadata.
/// </summary>
internal sealed record VacancySeedIgnoreRequest(
    [property: JsonPropertyName("strategy_id")] long StrategyId,
    [property: JsonPropertyName("vacancy_ids")] List<string> VacancyIds);
