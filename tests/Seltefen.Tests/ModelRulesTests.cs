/*
 * Checks the rules of the Core model helpers that the other code relies on, each test standing
 * alone with no shared state. Wire-string conversions must round-trip for every enum member, and
 * the strict parsers must throw on any other spelling. The pause-reason parser is the one lenient
 * parser, and it maps anything unknown to None. Further tests cover when a strategy counts as paid
 * and running, the early expiry of access tokens, and how kopeck amounts are shown as roubles.
 */
using System.Globalization;
using Seltefen.Core.Auth;
using Seltefen.Core.Models;
using Xunit;

namespace Seltefen.Tests;

/// <summary>The rules in the Core models that the wire format and the screens rest on.</summary>
public class ModelRulesTests
{
    /// <summary>
    /// Looping over Enum.GetValues means any member added later without a wire string or a parser
    /// case fails here.
    /// </summary>
    [Fact]
    public void Wire_strings_round_trip_for_every_member()
    {
        foreach (var s in Enum.GetValues<ApplyStatus>())
            Assert.Equal(s, ApplyStatusExtensions.Parse(s.ToWireString()));
        foreach (var m in Enum.GetValues<StartMode>())
            Assert.Equal(m, StrategyEnumExtensions.ParseStartMode(m.ToWireString()));
        foreach (var m in Enum.GetValues<IntensityMode>())
            Assert.Equal(m, StrategyEnumExtensions.ParseIntensity(m.ToWireString()));
        foreach (var m in Enum.GetValues<LetterMode>())
            Assert.Equal(m, StrategyEnumExtensions.ParseLetterMode(m.ToWireString()));
        foreach (var m in Enum.GetValues<RelevanceMode>())
            Assert.Equal(m, StrategyEnumExtensions.ParseRelevanceMode(m.ToWireString()));
        foreach (var p in Enum.GetValues<SubscriptionPlan>())
            Assert.Equal(p, SubscriptionEnumExtensions.ParsePlan(p.ToWireString()));

        // A consistently wrong spelling would still round-trip, so these lines fix the exact
        // snake_case text for members whose names have more than one word.
        Assert.Equal("hh_limit", ApplyStatus.HhLimit.ToWireString());
        Assert.Equal("title_and_text", RelevanceMode.TitleAndText.ToWireString());
        Assert.Equal("ai_pack", OrderKind.AiPack.ToWireString());
        // These enums are only checked in the parse direction, each against its exact lower-case
        // wire text.
        Assert.Equal(VacancyAction.Process, VacancyActionExtensions.Parse("process"));
        Assert.Equal(VacancyAction.Skip, VacancyActionExtensions.Parse("skip"));
        Assert.Equal(HwidStatus.New, HwidStatusExtensions.Parse("new"));
        Assert.Equal(HwidStatus.Bound, HwidStatusExtensions.Parse("bound"));
        Assert.Equal(PaymentKind.AiPack, PaymentKindExtensions.Parse("ai_pack"));
        Assert.Equal(StrategyOrderStatus.Expired, StrategyOrderStatusExtensions.Parse("expired"));
        Assert.Equal(AiPackOrderStatus.Refunded, AiPackOrderStatusExtensions.Parse("refunded"));
        Assert.Equal(SubscriptionStatus.Suspended, SubscriptionEnumExtensions.ParseStatus("suspended"));
    }

    [Fact]
    public void Strict_parsers_reject_other_casing_and_unknown_text()
    {
        // The match is case-sensitive, so a capitalised form of a valid value is rejected.
        Assert.Throws<ArgumentException>(() => ApplyStatusExtensions.Parse("Applied"));
        // No trimming is done: a single leading space makes valid text fail.
        Assert.Throws<ArgumentException>(() => StrategyEnumExtensions.ParseStartMode(" only_new"));
        Assert.Throws<ArgumentException>(() => StrategyEnumExtensions.ParseIntensity("extreme"));
        Assert.Throws<ArgumentException>(() => StrategyEnumExtensions.ParseLetterMode("ai"));
        Assert.Throws<ArgumentException>(() => StrategyEnumExtensions.ParseRelevanceMode("ai"));
        Assert.Throws<ArgumentException>(() => SubscriptionEnumExtensions.ParsePlan("Basic"));
        // Empty text throws here, unlike the pause-reason parser, which treats it as None.
        Assert.Throws<ArgumentException>(() => SubscriptionEnumExtensions.ParseStatus(""));
        Assert.Throws<ArgumentException>(() => VacancyActionExtensions.Parse("apply"));
        Assert.Throws<ArgumentException>(() => HwidStatusExtensions.Parse("Bound"));
        Assert.Throws<ArgumentException>(() => PaymentKindExtensions.Parse("aipack"));
        Assert.Throws<ArgumentException>(() => StrategyOrderStatusExtensions.Parse("Paid"));
        Assert.Throws<ArgumentException>(() => AiPackOrderStatusExtensions.Parse(""));
        // Going the other way, a numeric value outside the defined members throws
        // ArgumentOutOfRangeException, not ArgumentException.
        Assert.Throws<ArgumentOutOfRangeException>(() => ((ApplyStatus)99).ToWireString());
        Assert.Throws<ArgumentOutOfRangeException>(() => ((IntensityMode)99).ToWireString());
        // Labels never throw: an unmapped value falls back to its name.
        Assert.Equal("99", ((ApplyStatus)99).ToRu());
    }

    [Fact]
    public void Pause_reason_parser_is_lenient()
    {
        // The wire text carries a "paused_" prefix that the enum member names drop.
        Assert.Equal(StrategyPausedReason.HhLimitReached, StrategyPausedReasonExtensions.Parse("paused_hh_limit_reached"));
        Assert.Equal(StrategyPausedReason.ResumeUnavailable, StrategyPausedReasonExtensions.Parse("paused_resume_unavailable"));
        Assert.Equal(StrategyPausedReason.SubscriptionExpired, StrategyPausedReasonExtensions.Parse("paused_subscription_expired"));
        // Null, empty and unknown text all give None instead of throwing.
        Assert.Equal(StrategyPausedReason.None, StrategyPausedReasonExtensions.Parse(null));
        Assert.Equal(StrategyPausedReason.None, StrategyPausedReasonExtensions.Parse(""));
        Assert.Equal(StrategyPausedReason.None, StrategyPausedReasonExtensions.Parse("paused_by_moon"));
        // None has an empty label, so no pause text shows; a real reason has a non-empty label.
        Assert.Equal("", StrategyPausedReason.None.ToRu());
        Assert.NotEqual("", StrategyPausedReason.HhLimitReached.ToRu());
    }

    [Fact]
    public void IsPaidAndRunning_needs_a_future_paid_until_and_no_freeze()
    {
        var now = DateTimeOffset.UtcNow;
        var s = new StrategyModel(1, "s", true, StartMode.ApplyAllNow, null, IntensityMode.Calm, 50, LetterMode.None, null,
            RelevanceMode.None, false, null, StrategyPausedReason.None, null, false, [], now, now);
        // PaidUntil has not been given a future time yet, so even this enabled strategy does not
        // count as running.
        Assert.False(s.IsPaidAndRunning);
        // One hour ahead counts as running, one hour behind does not, and IsFrozen overrides even
        // a future PaidUntil.
        Assert.True((s with { PaidUntil = now.AddHours(1) }).IsPaidAndRunning);
        Assert.False((s with { PaidUntil = now.AddHours(-1) }).IsPaidAndRunning);
        Assert.False((s with { PaidUntil = now.AddHours(1), IsFrozen = true }).IsPaidAndRunning);
    }

    [Fact]
    public void Access_token_counts_as_expired_thirty_seconds_early()
    {
        // A fixed issue time makes the boundary exact and independent of the clock.
        var issued = new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);
        var t = new TokenPair("a", "r", "s", 3600, issued);
        // The lifetime is 3600 s, and 3600 − 30 = 3570 is the first second that counts as expired,
        // so the comparison includes the boundary.
        Assert.False(t.IsAccessExpired(issued.AddSeconds(3569)));
        Assert.True(t.IsAccessExpired(issued.AddSeconds(3570)));
    }

    [Fact]
    public void Money_drops_decimals_only_for_whole_roubles()
    {
        // Separators are read from ru-RU instead of being written in, so the test does not depend
        // on the characters the platform uses.
        var ru = CultureInfo.GetCultureInfo("ru-RU").NumberFormat;
        // Input is in kopecks: 50000 is exactly 500 roubles, so no decimals are shown.
        Assert.Equal($"500 ₽", MoneyFormatter.FormatRub(50000));
        // 12345 is 123.45 roubles, so both decimals are kept with the ru-RU separator.
        Assert.Equal($"123{ru.NumberDecimalSeparator}45 ₽", MoneyFormatter.FormatRub(12345));
        // 150000 is a whole 1500 roubles, shown with the group separator and no decimals.
        Assert.Equal($"1{ru.NumberGroupSeparator}500 ₽", MoneyFormatter.FormatRub(150000));
    }
}
