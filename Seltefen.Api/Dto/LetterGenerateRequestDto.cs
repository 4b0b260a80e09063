/*
 * Request body for letter generation with snake_case keys; StrategyId, ResumeId and Title are
 * non-nullable, while VacancyId, Employer and Url are declared nullable.
 */
using System.Text.Json.Serialization;

namespace Seltefen.Api.Dto;

internal sealed record LetterGenerateRequestDto(
    [property: JsonPropertyName("strategy_id")]  long StrategyId,
    [property: JsonPropertyName("vacancy_id")]   string? VacancyId,
    [property: JsonPropertyName("title")]        string Title,
    [property: JsonPropertyName("employer")]     string? Employer,
    [property: JsonPropertyName("url")]          string? Url,
    [property: JsonPropertyName("resume_id")]    long ResumeId);
