namespace Seltefen.Core.Models;

/// <summary>
/// Что агенту нужно делать с вакансией в выдаче.
/// </summary>
public enum VacancyAction
{
    /// <summary>Отправить отклик.</summary>
    Process = 0,

    /// <summary>Не отправлять — детали в <c>skip_reason</c>.</summary>
    Skip = 1,
}

public static class VacancyActionExtensions
{
    /// <summary>
    /// Matching is exact and case-sensitive; any other string throws ArgumentException.
    /// </summary>
    public static VacancyAction Parse(string s) => s switch
    {
        "process" => VacancyAction.Process,
        "skip" => VacancyAction.Skip,
        _ => throw new System.ArgumentException($"Unknown vacancy action: {s}"),
    };
}
