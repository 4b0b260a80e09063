/*
 * Describes a search strategy as immutable records holding its settings, paid period, pause state
 * and ordered search sources. Pause reasons come from wire strings through a lenient parser that
 * maps empty or unknown text to None, and None has an empty Russian message. IsPaidAndRunning
 * reads the clock on every access, so its value can change between reads. For example, a null
 * PaidUntil gives false, and PaidUntil one hour ahead with IsFrozen false gives true.
 */
using System;
using System.Collections.Generic;

namespace Seltefen.Core.Models;

public sealed record SearchSourceModel(
    long Id,
    string Url,
    long? ResumeId,
    int SortOrder);

public static class StrategyPausedReasonExtensions
{
    /// <summary>
    /// Unlike the other parsers, this one never throws: null, "" and any unrecognised string all
    /// give None, so an unexpected reason reads as not paused.
    /// </summary>
    public static StrategyPausedReason Parse(string? wire) => wire switch
    {
        "" => StrategyPausedReason.None,
        "paused_resume_unavailable" => StrategyPausedReason.ResumeUnavailable,
        "paused_hh_limit_reached" => StrategyPausedReason.HhLimitReached,
        "paused_subscription_expired" => StrategyPausedReason.SubscriptionExpired,
        _ => StrategyPausedReason.None,
    };

    /// <summary>
    /// None and any unmapped value give an empty string, so callers can treat an empty message as
    /// nothing to show.
    /// </summary>
    public static string ToRu(this StrategyPausedReason r) => r switch
    {
        StrategyPausedReason.ResumeUnavailable => "Резюме недоступно: оно в архиве на hh.ru или скрыто. Верните резюме или выберите другое и запустите стратегию заново.",
        StrategyPausedReason.HhLimitReached => "Достигнут дневной лимит откликов hh.ru. Возобновится автоматически после обнуления.",
        StrategyPausedReason.SubscriptionExpired => "Подписка истекла. Продлите тариф, чтобы возобновить работу стратегии.",
        _ => "",
    };
}

// Все данные стратегии с текущими настройками, оплаченным периодом и источниками поиска.
public sealed record StrategyModel(
    long Id,
    string Name,
    bool IsEnabled,
    StartMode StartMode,
    DateTimeOffset? SeedCompletedAt,
    IntensityMode Intensity,
    int DailyLimit,
    LetterMode LetterMode,
    string? StaticLetter,
    RelevanceMode RelevanceMode,
    bool AiResumeSelect,
    long? FallbackResumeId,
    StrategyPausedReason PausedReason,
    DateTimeOffset? PaidUntil,
    bool IsFrozen,
    IReadOnlyList<SearchSourceModel> Sources,
    DateTimeOffset CreatedAt,
    DateTimeOffset UpdatedAt)
{
    // Истина, только если стратегия не заморожена и оплаченный период ещё не истёк.
    public bool IsPaidAndRunning => !IsFrozen && PaidUntil is { } paidUntil && paidUntil > DateTimeOffset.UtcNow;
}
