/*
 * Records for resume request bodies, whose properties are bound to snake_case JSON keys through
 * JsonPropertyName. A sync request wraps a list of items, each with an identifier, URL, title and
 * optional name; separate records carry a hidden flag or nullable refresh fields.
 */
using System.Text.Json.Serialization;

namespace Seltefen.Api.Dto;

/// <summary>
/// Name defaults to null, so an item whose JSON has no "name" key still deserializes.
/// </summary>
internal sealed record ResumeSyncItemDto(
    [property: JsonPropertyName("hh_resume_id")] string HhResumeId,
    [property: JsonPropertyName("hh_url")] string HhUrl,
    [property: JsonPropertyName("title")] string Title,
    [property: JsonPropertyName("name")] string? Name = null);

internal sealed record ResumeSyncRequest(
    [property: JsonPropertyName("items")] List<ResumeSyncItemDto> Items);

internal sealed record ResumeSetHiddenRequest(
    [property: JsonPropertyName("is_hidden")] bool IsHidden);

internal sealed record ResumeRefreshRequest(
    [property: JsonPropertyName("title")] string? Title,
    [property: JsonPropertyName("keywords")] List<string>? Keywords,
    [property: JsonPropertyName("full_text")] string? FullText,
    [property: JsonPropertyName("summary")] string? Summary);
