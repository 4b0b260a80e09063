/*
 * Immutable records hold a subscription's plan, status, expiry and limits, pair it with a
 * device-binding status as a licence check result, and describe payments. A static helper converts
 * payment kind strings to enum values and enum values to Russian labels.
 */
namespace Seltefen.Core.Models;

public sealed record SubscriptionLimits(
    int MaxStrategies,
    int DailyLimit,
    IReadOnlyList<string> Intensities,
    IReadOnlyList<string> LetterModes,
    IReadOnlyList<string> AiFeatures);

public sealed record SubscriptionInfo(
    SubscriptionPlan Plan,
    SubscriptionStatus Status,
    DateTimeOffset ExpiresAt,
    SubscriptionLimits Limits);

public sealed record LicenseCheckResult(
    SubscriptionInfo Subscription,
    HwidStatus HwidStatus);

public sealed record PaymentItem(
    long Id,
    PaymentKind Kind,
    string Title,
    int AmountKopecks,
    string Status,
    DateTimeOffset CreatedAt,
    DateTimeOffset? PaidAt);

public static class PaymentKindExtensions
{
    /// <summary>
    /// Matching is exact and case-sensitive, and any other string throws ArgumentException.
    /// </summary>
    public static PaymentKind Parse(string s) => s switch
    {
        "strategy" => PaymentKind.Strategy,
        "ai_pack" => PaymentKind.AiPack,
        _ => throw new ArgumentException($"Unknown payment kind: {s}")
    };

    public static string ToRu(this PaymentKind k) => k switch
    {
        PaymentKind.Strategy => "Стратегия",
        PaymentKind.AiPack => "Пакет ИИ-генераций",
        _ => k.ToString()
    };
}
