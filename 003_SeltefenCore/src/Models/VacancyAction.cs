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
