/*
 * Gives each order kind a fixed lowercase wire name and holds the result of starting a checkout.
 */
namespace Seltefen.Core.Models;

public static class OrderKindExtensions
{
    /// <summary>
    /// A kind value with no mapping here throws rather than producing an unknown name.
    /// </summary>
    public static string ToWireString(this OrderKind k) => k switch
    {
        OrderKind.Strategy => "strategy",
        OrderKind.AiPack   => "ai_pack",
        _ => throw new ArgumentOutOfRangeException(nameof(k)),
    };
}

public sealed record CheckoutResult(
    string PaymentId,
    int AmountKopecks,
    string Status,
    string CheckoutUrl,
    bool IsStub);
