/*
 * An upgrade quote in kopecks for the remaining days, flagging whether payment is needed.
 */
namespace Seltefen.Core.Models;

public sealed record UpgradeQuote(
    int ExtraKopecks,
    int NewTotalForRemainingKopecks,
    int OldTotalForRemainingKopecks,
    int RemainingDays,
    bool RequiresPayment);
