/*
 * Maps subscription plans and statuses between snake_case wire strings and enums, and gives
 * Russian plan labels. ParsePlan and ToWireString are exact inverses over the same five strings,
 * while statuses are only parsed.
 */
using System;

namespace Seltefen.Core.Models;

public static class SubscriptionEnumExtensions
{
    /// <summary>
    /// Throws ArgumentException on unknown or differently cased text such as "Basic", unlike the
    /// lenient pause-reason parser.
    /// </summary>
    public static SubscriptionPlan ParsePlan(string s) => s switch
    {
        "free_trial" => SubscriptionPlan.FreeTrial,
        "basic" => SubscriptionPlan.Basic,
        "standard" => SubscriptionPlan.Standard,
        "pro" => SubscriptionPlan.Pro,
        "custom" => SubscriptionPlan.Custom,
        _ => throw new ArgumentException($"Unknown plan: {s}"),
    };

    public static string ToWireString(this SubscriptionPlan p) => p switch
    {
        SubscriptionPlan.FreeTrial => "free_trial",
        SubscriptionPlan.Basic => "basic",
        SubscriptionPlan.Standard => "standard",
        SubscriptionPlan.Pro => "pro",
        SubscriptionPlan.Custom => "custom",
        _ => throw new ArgumentOutOfRangeException(nameof(p)),
    };

    /// <summary>
    /// A value with no label falls back to its enum name instead of throwing.
    /// </summary>
    public static string ToRu(this SubscriptionPlan p) => p switch
    {
        SubscriptionPlan.FreeTrial => "Пробный",
        SubscriptionPlan.Basic => "Базовый",
        SubscriptionPlan.Standard => "Стандарт",
        SubscriptionPlan.Pro => "Про",
        SubscriptionPlan.Custom => "Индивидуальный",
        _ => p.ToString(),
    };

    /// <summary>
    /// Only exact lowercase strings match, so "Active" or an empty string throws ArgumentException.
    /// </summary>
    public static SubscriptionStatus ParseStatus(string s) => s switch
    {
        "active" => SubscriptionStatus.Active,
        "expired" => SubscriptionStatus.Expired,
        "cancelled" => SubscriptionStatus.Cancelled,
        "suspended" => SubscriptionStatus.Suspended,
        _ => throw new ArgumentException($"Unknown status: {s}"),
    };
}
