/*
 * Records for the checkout exchange and the payment history, read and written by System.Text.Json
 * under the snake_case names in each attribute. A request names an order by kind and id, while
 * responses give amounts in kopecks and status as plain strings.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Seltefen.Api.Dto;

internal sealed record CheckoutRequestDto(
    [property: JsonPropertyName("kind")] string Kind,
    [property: JsonPropertyName("order_id")] long OrderId);

/// <summary>
/// IsStub carries the is_stub flag exactly as received.
/// </summary>
internal sealed record CheckoutResponseDto(
    [property: JsonPropertyName("payment_id")] string PaymentId,
    [property: JsonPropertyName("amount_kopecks")] int AmountKopecks,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("checkout_url")] string CheckoutUrl,
    [property: JsonPropertyName("is_stub")] bool IsStub);

/// <summary>
/// PaidAt is nullable, so a null or absent paid_at gives null, whereas an absent created_at leaves
/// the default DateTimeOffset.
/// </summary>
internal sealed record PaymentItemDto(
    [property: JsonPropertyName("id")] long Id,
    [property: JsonPropertyName("kind")] string Kind,
    [property: JsonPropertyName("title")] string Title,
    [property: JsonPropertyName("amount_kopecks")] int AmountKopecks,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("created_at")] System.DateTimeOffset CreatedAt,
    [property: JsonPropertyName("paid_at")] System.DateTimeOffset? PaidAt);

internal sealed record PaymentsResponseDto(
    [property: JsonPropertyName("items")] List<PaymentItemDto> Items);
