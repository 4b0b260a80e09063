/*
 * Tells whether a payment bought a strategy or an AI pack.
 */
namespace Seltefen.Core.Models;

public enum PaymentKind { Strategy, AiPack }
