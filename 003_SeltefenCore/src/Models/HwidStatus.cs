/*
 * Whether this machine's fingerprint is already bound to the license or is new.
 */
namespace Seltefen.Core.Models;

/// <summary>Статус привязки отпечатка машины к лицензии.</summary>
public enum HwidStatus
{
    Bound,
    New,
}
