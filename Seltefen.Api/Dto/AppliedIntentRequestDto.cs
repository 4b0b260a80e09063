namespace Seltefen.Api.Dto;

using System.Text.Json.Serialization;

/// <summary>
/// Request body for POST /applied/intent.
/// </summary>
internal sealed record AppliedIntentRequestDto(
    [property: JsonPropertyName("strategy_id")]  long   StrategyId,
    [property: JsonPropertyName("vacancy_id")]   string VacancyId,
    [property: JsonPropertyName("resume_id")]    long   ResumeId,
    [property: JsonPropertyName("title")]        string Title,
    [property: JsonPropertyName("employer")]     string Employer,
    [property: JsonPropertyName("url")]          string Url
);
