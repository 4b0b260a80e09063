/*
 * Holds a search source's id, URL, optional resume id and sort position under snake_case JSON
 * keys.
 */
using System.Text.Json.Serialization;

namespace Seltefen.Api.Dto;

internal sealed record SearchSourceDto(
    [property: JsonPropertyName("id")] long Id,
    [property: JsonPropertyName("url")] string Url,
    [property: JsonPropertyName("resume_id")] long? ResumeId,
    [property: JsonPropertyName("sort_order")] int SortOrder);
