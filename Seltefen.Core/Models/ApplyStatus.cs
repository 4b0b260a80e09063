namespace Seltefen.Core.Models;

/// <summary>
/// Статус отклика: применяется и в <c>issue-intent</c>, и в <c>confirm-applied</c>.
/// </summary>
public enum ApplyStatus
{
    /// <summary>Отклик отправлен без ошибок.</summary>
    Applied = 0,

    /// <summary>Вакансия требует тест (в нашей модели — Skipped).</summary>
    SkippedTest = 1,

    /// <summary>Пропущено: вакансия требует сопроводительное письмо.</summary>
    SkippedLetter = 2,

    /// <summary>Вакансия открывается на внешней платформе.</summary>
    SkippedRedirect = 3,

    /// <summary>Отсеяно фильтром релевантности.</summary>
    SkippedIrrelevant = 4,

    /// <summary>На вакансию уже был отклик.</summary>
    AlreadyApplied = 5,

    /// <summary>Отклик этому работодателю уже отправлен.</summary>
    DuplicateEmployer = 6,

    /// <summary>Любая иная ошибка — детали в <c>Note</c>.</summary>
    Error = 7,

    /// <summary>Дневной лимит откликов hh.ru исчерпан.</summary>
    HhLimit = 8,
}
