/*
 * Response to letter generation: the letter text and its TokensUsed count.
 */
using System.Text.Json.Serialization;

namespace Seltefen.Api.Dto;

internal sealed record LetterGenerateResponseDto(
    [property: JsonPropertyName("letter")]      string Letter,
    [property: JsonPropertyName("tokens_used")] int TokensUsed);
