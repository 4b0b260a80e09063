/*
 * Defines the request and response JSON for quoting a change to a strategy's configuration, with
 * each property mapped to a snake_case field name.
 */
using System.Text.Json.Serialization;

namespace Seltefen.Api.Dto;

internal sealed record UpgradeQuoteRequestDto(
    [property: JsonPropertyName("new_config")] StrategyConfigForQuoteDto NewConfig);

/// <summary>
/// Amounts are int kopecks; RequiresPayment is its own field, not computed here from ExtraKopecks.
/// </summary>
internal sealed record UpgradeQuoteResponseDto(
    [property: JsonPropertyName("extra_kopecks")] int ExtraKopecks,
    [property: JsonPropertyName("new_total_for_remaining_kopecks")] int NewTotalForRemainingKopecks,
    [property: JsonPropertyName("old_total_for_remaining_kopecks")] int OldTotalForRemainingKopecks,
    [property: JsonPropertyName("remaining_days")] int RemainingDays,
    [property: JsonPropertyName("requires_payment")] bool RequiresPayment);
