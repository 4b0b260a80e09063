/*
 * Defines a subscription order record and converts its status between lowercase strings and
 * Russian display labels. Parse turns a lowercase string into a status, and ToRu turns a status
 * into a label to show.
 */
namespace Seltefen.Core.Models;

public sealed record StrategyOrder(
    long Id,
    long UserId,
    long StrategyId,
    int PeriodDays,
    int BaseKopecks,
    int OptionsKopecks,
    int DiscountKopecks,
    int TotalKopecks,
    long? ParentOrderId,
    StrategyOrderStatus Status,
    string YookassaPaymentId,
    DateTimeOffset CreatedAt,
    DateTimeOffset? PaidAt,
    DateTimeOffset? ActivatesUntil);

public static class StrategyOrderStatusExtensions
{
    /// <summary>
    /// Matching is exact and case-sensitive, so "Paid" or " paid" throws ArgumentException rather
    /// than yielding a status.
    /// </summary>
    public static StrategyOrderStatus Parse(string s) => s switch
    {
        "pending"   => StrategyOrderStatus.Pending,
        "paid"      => StrategyOrderStatus.Paid,
        "cancelled" => StrategyOrderStatus.Cancelled,
        "refunded"  => StrategyOrderStatus.Refunded,
        "expired"   => StrategyOrderStatus.Expired,
        _           => throw new ArgumentException("Unknown order status: " + s),
    };

    /// <summary>
    /// A status value with no label here falls back to its enum name via ToString instead of
    /// throwing.
    /// </summary>
    public static string ToRu(this StrategyOrderStatus s) => s switch
    {
        StrategyOrderStatus.Pending   => "Ожидает оплаты",
        StrategyOrderStatus.Paid      => "Оплачен",
        StrategyOrderStatus.Cancelled => "Отменён",
        StrategyOrderStatus.Refunded  => "Возврат",
        StrategyOrderStatus.Expired   => "Просрочен",
        _                             => s.ToString(),
    };
}
