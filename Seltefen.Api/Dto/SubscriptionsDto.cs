using System;
using System.Text.Json.Serialization;

namespace Seltefen.Api.Dto;

/// <summary>
/// Each property's JSON key is set by JsonPropertyName, so renaming a C# property leaves the wire
/// format unchanged; Limits nests a SubscriptionLimitsDto.
/// </summary>
internal sealed record SubscriptionResponseDto(
    [property: JsonPropertyName("plan")] string Plan,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("expires_at")] DateTimeOffset ExpiresAt,
    [property: JsonPropertyName("limits")] SubscriptionLimitsDto Limits);

/// <summary>
/// Pairs a SubscriptionResponseDto with the hardware-id status, kept as raw text rather than an
/// enum.
/// </summary>
internal sealed record LicenseCheckResponse(
    [property: JsonPropertyName("subscription")] SubscriptionResponseDto Subscription,
    [property: JsonPropertyName("hwid_status")] string HwidStatus);

/// <summary>
/// String fields carry mode names as plain text, so their values are not checked on this side.
/// </summary>
internal sealed record StrategyConfigForQuoteDto(
    [property: JsonPropertyName("daily_limit")] int DailyLimit,
    [property: JsonPropertyName("intensity")] string Intensity,
    [property: JsonPropertyName("relevance_mode")] string RelevanceMode,
    [property: JsonPropertyName("ai_resume_select")] bool AiResumeSelect,
    [property: JsonPropertyName("letter_mode")] string LetterMode);

/// <summary>
/// Request body nests the strategy settings under the "config" key.
/// </summary>
internal sealed record PriceQuoteRequestDto(
    [property: JsonPropertyName("config")] StrategyConfigForQuoteDto Config);

/// <summary>
/// Amounts are whole kopecks held in an int, so no floating-point rounding enters prices.
/// </summary>
internal sealed record PriceBreakdownLineDto(
    [property: JsonPropertyName("code")] string Code,
    [property: JsonPropertyName("label")] string Label,
    [property: JsonPropertyName("kopecks")] int Kopecks);

/// <summary>
/// Money fields are int kopecks while Multiplier is a double; nothing here checks how base, options
/// and total relate.
/// </summary>
internal sealed record PeriodPriceDto(
    [property: JsonPropertyName("days")] int Days,
    [property: JsonPropertyName("multiplier")] double Multiplier,
    [property: JsonPropertyName("base_kopecks")] int BaseKopecks,
    [property: JsonPropertyName("options_kopecks")] int OptionsKopecks,
    [property: JsonPropertyName("total_kopecks")] int TotalKopecks,
    [property: JsonPropertyName("discount_percent")] int DiscountPercent);
