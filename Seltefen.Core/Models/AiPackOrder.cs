/*
 * Represents an order for a pack of AI generations, with a status parsed from lowercase text and a
 * price stored as whole kopecks.
 */
using System;

namespace Seltefen.Core.Models;

public enum AiPackOrderStatus
{
    Pending,
    Paid,
    Cancelled,
    Refunded,
}

public static class AiPackOrderStatusExtensions
{
    /// <summary>
    /// Matching is exact and case-sensitive, so "Paid" or an empty string throws ArgumentException
    /// instead of mapping to a status.
    /// </summary>
    public static AiPackOrderStatus Parse(string s) => s switch
    {
        "pending" => AiPackOrderStatus.Pending,
        "paid" => AiPackOrderStatus.Paid,
        "cancelled" => AiPackOrderStatus.Cancelled,
        "refunded" => AiPackOrderStatus.Refunded,
        _ => throw new System.ArgumentException("Unknown ai pack status: " + s),
    };
}

/// <summary>
/// AmountKopecks counts kopecks, so 49900 means 499 roubles.
/// </summary>
public sealed record AiPackOrder(
    long Id,
    long UserId,
    int GenerationsCount,
    int AmountKopecks,
    AiPackOrderStatus Status,
    string? YookassaPaymentId,
    DateTimeOffset CreatedAt,
    DateTimeOffset? PaidAt);
