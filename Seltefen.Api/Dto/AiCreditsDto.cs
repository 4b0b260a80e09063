/*
 * Record types that carry AI generation packs and credit balances as JSON. Each JsonPropertyName
 * attribute maps a snake_case wire name onto a PascalCase property.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Seltefen.Api.Dto;

/// <summary>
/// Price is an integer count of kopecks, so 149 rubles arrives as 14900.
/// </summary>
internal sealed record AiPackOptionDto(
    [property: JsonPropertyName("generations")] int Generations,
    [property: JsonPropertyName("kopecks")] int Kopecks);

internal sealed record AiPackOptionsResponseDto(
    [property: JsonPropertyName("packs")] List<AiPackOptionDto> Packs);

internal sealed record AiCreditsResponseDto(
    [property: JsonPropertyName("balance")] int Balance,
    [property: JsonPropertyName("updated_at")] System.DateTimeOffset UpdatedAt);

/// <summary>
/// Only the wanted generation count is sent; no price travels with the order.
/// </summary>
internal sealed record CreateAiPackOrderRequestDto(
    [property: JsonPropertyName("generations_count")] int GenerationsCount);
