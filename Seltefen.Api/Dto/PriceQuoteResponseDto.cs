/*
 * Carries a price quote as JSON, with int amounts in kopecks under snake_case names, plus
 * breakdown lines and per-period prices.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Seltefen.Api.Dto;

internal sealed record PriceQuoteResponseDto(
    [property: JsonPropertyName("base_kopecks")] int BaseKopecks,
    [property: JsonPropertyName("options_kopecks")] int OptionsKopecks,
    [property: JsonPropertyName("breakdown")] List<PriceBreakdownLineDto> Breakdown,
    [property: JsonPropertyName("period_prices")] List<PeriodPriceDto> PeriodPrices);
