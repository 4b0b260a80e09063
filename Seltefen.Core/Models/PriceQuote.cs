/*
 * Holds a price quote in kopecks, with option breakdown lines and per-period prices.
 */
namespace Seltefen.Core.Models;

public sealed record PriceQuote(
    int BaseKopecks,
    int OptionsKopecks,
    IReadOnlyList<PriceBreakdownLine> Breakdown,
    IReadOnlyList<PeriodPrice> PeriodPrices);
