// Backend stand-in: strategy prices computed from the configuration, and the AI packs on sale.
using Seltefen.Api.Dto;

namespace Seltefen.Stubs;

internal static class Pricing
{
    public static readonly (int Generations, int Kopecks)[] AiPacks = [(10, 19_900), (50, 79_000), (100, 129_000)];

    /// <summary>Days, price multiplier of the 30-day price, discount shown.</summary>
    private static readonly (int Days, double Multiplier, int DiscountPercent)[] Periods = [(7, 0.3, 0), (14, 0.55, 8), (30, 1.0, 17)];

    public static StrategyConfigForQuoteDto ConfigOf(BackendState.Strategy s) =>
        new(s.DailyLimit, s.Intensity, s.RelevanceMode, s.AiResumeSelect, s.LetterMode);

    /// <summary>The 30-day price: a base by daily limit plus one line per paid option.</summary>
    public static PriceQuoteResponseDto Quote(StrategyConfigForQuoteDto c)
    {
        var baseKopecks = 29_900 + c.DailyLimit * 200;
        var lines = new List<PriceBreakdownLineDto>
        {
            new("intensity", "Интенсивность: " + c.Intensity, c.Intensity switch { "aggressive" => 10_000, "ultra" => 20_000, _ => 0 }),
            new("letter_mode", "Сопроводительное: " + c.LetterMode, c.LetterMode == "llm" ? 20_000 : 0),
            new("relevance_mode", "Релевантность: " + c.RelevanceMode, c.RelevanceMode switch { "title" => 15_000, "title_and_text" => 25_000, _ => 0 }),
            new("ai_resume_select", "ИИ-подбор резюме", c.AiResumeSelect ? 10_000 : 0),
        };
        var options = lines.Sum(l => l.Kopecks);
        var periods = Periods.Select(p => new PeriodPriceDto(p.Days, p.Multiplier, (int)(baseKopecks * p.Multiplier),
            (int)(options * p.Multiplier), (int)((baseKopecks + options) * p.Multiplier * (100 - p.DiscountPercent) / 100 / 100) * 100,
            p.DiscountPercent)).ToList();
        return new PriceQuoteResponseDto(baseKopecks, options, lines, periods);
    }

    /// <summary>
    /// The price of the remaining paid days under the new configuration against the old one; an
    /// unpaid strategy is priced as a full 30-day period.
    /// </summary>
    public static UpgradeQuoteResponseDto Upgrade(BackendState.Strategy s, StrategyConfigForQuoteDto newConfig)
    {
        var remaining = s.PaidUntil is { } until ? Math.Max(0, (int)Math.Ceiling((until - DateTimeOffset.UtcNow).TotalDays)) : 30;
        int ForRemaining(StrategyConfigForQuoteDto c) => Quote(c).PeriodPrices.Single(p => p.Days == 30).TotalKopecks * remaining / 30;
        var oldTotal = s.PaidUntil is null ? 0 : ForRemaining(ConfigOf(s));
        var newTotal = ForRemaining(newConfig);
        var extra = Math.Max(0, newTotal - oldTotal);
        return new UpgradeQuoteResponseDto(extra, newTotal, oldTotal, remaining, extra > 0);
    }
}
