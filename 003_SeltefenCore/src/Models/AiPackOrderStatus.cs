/*
 * Lifecycle states of an order for extra AI generations.
 */
namespace Seltefen.Core.Models;

public enum AiPackOrderStatus { Pending, Paid, Cancelled, Refunded }
