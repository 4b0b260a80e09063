/*
 * Request body for a relevance check with snake_case keys; VacancyDescription defaults to null, so
 * callers may omit it, and Mode is a plain string.
 */
using System.Text.Json.Serialization;

namespace Seltefen.Api.Dto;

internal sealed record RelevanceCheckRequestDto(
    [property: JsonPropertyName("strategy_id")]        long StrategyId,
    [property: JsonPropertyName("vacancy_title")]      string VacancyTitle,
    [property: JsonPropertyName("resume_id")]          long ResumeId,
    [property: JsonPropertyName("mode")]               string Mode,
    [property: JsonPropertyName("vacancy_description")] string? VacancyDescription = null);
