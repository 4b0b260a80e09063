/*
 * Plan tiers, from the free trial up to a custom plan.
 */
namespace Seltefen.Core.Models;

public enum SubscriptionPlan
{
    FreeTrial,
    Basic,
    Standard,
    Pro,
    Custom,
}
