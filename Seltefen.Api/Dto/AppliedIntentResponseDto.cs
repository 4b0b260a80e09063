namespace Seltefen.Api.Dto;

using System;
using System.Text.Json.Serialization;

/// <summary>
/// Response body for POST /applied/intent.
/// </summary>
internal sealed record AppliedIntentResponseDto(
    [property: JsonPropertyName("intent_id")]  Guid IntentId,
    [property: JsonPropertyName("expires_in")] int  ExpiresIn
);
