/*
 * Defines the JSON shapes for requesting a strategy order and for returning a stored order, with
 * each property mapped to a snake_case field name.
 */
using System;
using System.Text.Json.Serialization;

namespace Seltefen.Api.Dto;

/// <summary>
/// PromoCode is nullable, so a request may carry no promo code at all.
/// </summary>
internal sealed record CreateStrategyOrderRequestDto(
    [property: JsonPropertyName("period_days")] int PeriodDays,
    [property: JsonPropertyName("promo_code")] string? PromoCode);

/// <summary>
/// ParentOrderId, PaidAt and ActivatesUntil are nullable and may be absent; money fields are int
/// kopecks, so 150000 means 1500 roubles.
/// </summary>
internal sealed record StrategyOrderDto(
    [property: JsonPropertyName("id")] long Id,
    [property: JsonPropertyName("user_id")] long UserId,
    [property: JsonPropertyName("strategy_id")] long StrategyId,
    [property: JsonPropertyName("period_days")] int PeriodDays,
    [property: JsonPropertyName("base_kopecks")] int BaseKopecks,
    [property: JsonPropertyName("options_kopecks")] int OptionsKopecks,
    [property: JsonPropertyName("discount_kopecks")] int DiscountKopecks,
    [property: JsonPropertyName("total_kopecks")] int TotalKopecks,
    [property: JsonPropertyName("parent_order_id")] long? ParentOrderId,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("yookassa_payment_id")] string YookassaPaymentId,
    [property: JsonPropertyName("created_at")] DateTimeOffset CreatedAt,
    [property: JsonPropertyName("paid_at")] DateTimeOffset? PaidAt,
    [property: JsonPropertyName("activates_until")] DateTimeOffset? ActivatesUntil);
