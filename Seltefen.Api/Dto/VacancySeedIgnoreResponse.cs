namespace Seltefen.Api.Dto;

using System.Text.Json.Serialization;

/// <summary>
/// Response body for POST /vacancies/seed-ignore.
/// </summary>
internal sealed record VacancySeedIgnoreResponse(
    [property: JsonPropertyName("seeded")]                   int Seeded,
    [property: JsonPropertyName("total_ignored_for_strategy")] int TotalIgnored
);
