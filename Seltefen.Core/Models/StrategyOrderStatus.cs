/*
 * States of a strategy order; unlike AI pack orders, it can also expire.
 */
namespace Seltefen.Core.Models;

public enum StrategyOrderStatus { Pending, Paid, Cancelled, Refunded, Expired }
