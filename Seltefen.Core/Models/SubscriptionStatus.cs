/*
 * States of a subscription: one active and three inactive.
 */
namespace Seltefen.Core.Models;

public enum SubscriptionStatus
{
    Active,
    Expired,
    Cancelled,
    Suspended,
}
