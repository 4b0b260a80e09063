/*
 * Carries an order as JSON with snake_case keys.
 */
using System;
using System.Text.Json.Serialization;

namespace Seltefen.Api.Dto;

/// <summary>
/// Only YookassaPaymentId and PaidAt are declared nullable; the [property:] target puts each JSON
/// name on the generated property, not on the constructor parameter.
/// </summary>
internal sealed record AiPackOrderDto(
    [property: JsonPropertyName("id")] long Id,
    [property: JsonPropertyName("user_id")] long UserId,
    [property: JsonPropertyName("generations_count")] int GenerationsCount,
    [property: JsonPropertyName("amount_kopecks")] int AmountKopecks,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("yookassa_payment_id")] string? YookassaPaymentId,
    [property: JsonPropertyName("created_at")] DateTimeOffset CreatedAt,
    [property: JsonPropertyName("paid_at")] DateTimeOffset? PaidAt);
