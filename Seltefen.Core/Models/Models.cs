/*
 * Defines the outcome codes of an application attempt, with conversions between enum values,
 * stored snake_case strings and Russian display labels, plus immutable records for history pages
 * and subscription pricing. ToWireString and Parse are inverse mappings, so a status written with
 * one reads back with the other. Adding an ApplyStatus member needs a matching arm in all three
 * switches, or the first two will throw for it.
 */
namespace Seltefen.Core.Models;

public static class ApplyStatusExtensions {
    /// <summary>
    /// Values with no arm, such as an integer cast to ApplyStatus, throw
    /// ArgumentOutOfRangeException rather than yielding a string.
    /// </summary>
    public static string ToWireString(this ApplyStatus s) => s switch {
        ApplyStatus.Applied            => "applied",
        ApplyStatus.SkippedTest        => "skipped_test",
        ApplyStatus.SkippedLetter      => "skipped_letter",
        ApplyStatus.SkippedRedirect    => "skipped_redirect",
        ApplyStatus.SkippedIrrelevant  => "skipped_irrelevant",
        ApplyStatus.AlreadyApplied     => "already_applied",
        ApplyStatus.DuplicateEmployer  => "duplicate_employer",
        ApplyStatus.Error              => "error",
        ApplyStatus.HhLimit            => "hh_limit",
        _ => throw new ArgumentOutOfRangeException(nameof(s)),
    };

    /// <summary>
    /// Matching is exact and case-sensitive: "Applied" or "applied " throws ArgumentException, and
    /// so does null, which only the discard arm matches.
    /// </summary>
    public static ApplyStatus Parse(string s) => s switch {
        "applied"             => ApplyStatus.Applied,
        "skipped_test"        => ApplyStatus.SkippedTest,
        "skipped_letter"      => ApplyStatus.SkippedLetter,
        "skipped_redirect"    => ApplyStatus.SkippedRedirect,
        "skipped_irrelevant"  => ApplyStatus.SkippedIrrelevant,
        "already_applied"     => ApplyStatus.AlreadyApplied,
        "duplicate_employer"  => ApplyStatus.DuplicateEmployer,
        "error"               => ApplyStatus.Error,
        "hh_limit"            => ApplyStatus.HhLimit,
        _ => throw new ArgumentException($"Unknown apply_status: {s}"),
    };

    /// <summary>
    /// Unlike ToWireString, an unmapped value falls back to its enum name, so producing a display
    /// label does not throw.
    /// </summary>
    public static string ToRu(this ApplyStatus s) => s switch {
        ApplyStatus.Applied            => "Отклик отправлен",
        ApplyStatus.SkippedTest        => "Пропущено: тестовое задание",
        ApplyStatus.SkippedLetter      => "Пропущено: требуется письмо",
        ApplyStatus.SkippedRedirect    => "Пропущено: переход на сайт работодателя",
        ApplyStatus.SkippedIrrelevant  => "Пропущено: нерелевантно",
        ApplyStatus.AlreadyApplied     => "Уже откликались",
        ApplyStatus.DuplicateEmployer  => "Дубль работодателя",
        ApplyStatus.Error              => "Ошибка",
        ApplyStatus.HhLimit            => "Лимит hh.ru",
        _ => s.ToString(),
    };
}

public sealed record HistoryItem(
    long Id,
    string VacancyId,
    string Title,
    string? Employer,
    string Url,
    ApplyStatus Status,
    long? ResumeId,
    bool LetterUsed,
    DateTimeOffset AppliedAt,
    string? Note);

public sealed record HistoryPage(
    IReadOnlyList<HistoryItem> Items,
    int Total,
    int? NextOffset);

public sealed record StrategyPricingConfig(
    int DailyLimit,
    IntensityMode Intensity,
    RelevanceMode RelevanceMode,
    bool AiResumeSelect,
    LetterMode LetterMode);

public sealed record PriceBreakdownLine(
    string Code,
    string Label,
    int Kopecks);

/// <summary>
/// Money amounts are whole kopecks, hundredths of a ruble, so 1 ruble 50 kopecks is stored as 150;
/// only Multiplier is fractional.
/// </summary>
public sealed record PeriodPrice(
    int Days,
    double Multiplier,
    int BaseKopecks,
    int OptionsKopecks,
    int TotalKopecks,
    int DiscountPercent);
