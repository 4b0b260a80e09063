namespace Seltefen.Api.Dto;

using System;
using System.Text.Json.Serialization;

/// <summary>
/// Request body for POST /applied/confirm.
/// </summary>
internal sealed record AppliedConfirmRequestDto(
    [property: JsonPropertyName("intent_id")]   Guid   IntentId,
    [property: JsonPropertyName("status")]      string Status,
    [property: JsonPropertyName("title")]       string Title,
    [property: JsonPropertyName("employer")]    string Employer,
    [property: JsonPropertyName("url")]         string Url,
    [property: JsonPropertyName("note")]        string Note,
    [property: JsonPropertyName("letter_used")] bool   LetterUsed
);
