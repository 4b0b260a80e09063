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

public static class HwidStatusExtensions
{
    /// <summary>
    /// Matching is exact and case-sensitive; any other string throws ArgumentException.
    /// </summary>
    public static HwidStatus Parse(string s) => s switch
    {
        "bound" => HwidStatus.Bound,
        "new" => HwidStatus.New,
        _ => throw new System.ArgumentException($"Unknown hwid status: {s}"),
    };
}
