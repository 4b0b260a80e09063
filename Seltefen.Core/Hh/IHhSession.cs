/*
 * Defines the single headless browser session the agent drives on hh.ru. It checks sign-in, lists
 * and parses the account's resumes, and hands out a browser context that keeps the stored sign-in
 * for search pages. Because Chromium takes a lock, one instance serves the whole process, and
 * ShutdownAsync ends it.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Playwright;

namespace Seltefen.Core.Hh;

/// <summary>
/// Управляет одним headless-Chromium-процессом с постоянным storageState.
/// Один экземпляр на процесс агента — гонять разные сессии нельзя (chromium возьмёт lock).
/// </summary>
public interface IHhSession
{
    /// <summary>
    /// Смоук-проверка: поднимает контекст, идёт на hh.ru и проверяет, что мы залогинены.
    /// Не дёргать часто: каждое открытие страницы — лишний запрос.
    /// </summary>
    Task EnsureSignedInAsync(CancellationToken ct = default);

    Task ShutdownAsync(CancellationToken ct = default);

    /// <summary>Список резюме аккаунта на /applicant/resumes. Не парсит сами резюме — это <see cref="ParseResumeAsync"/>.</summary>
    Task<IReadOnlyList<HhResumeSummary>> ListMyResumesAsync(CancellationToken ct = default);

    /// <summary>
    /// Браузерный контекст с сохранённой сессией для работы с выдачей.
    /// </summary>
    Task<IBrowserContext> AcquireContextAsync(CancellationToken ct = default);

    /// <summary>
    /// Открывает /resume/&lt;id&gt; и парсит структуру: желаемая должность, ключевые навыки,
    /// опыт (компания/должность/даты/обязанности), образование, языки, о себе и т.п.
    /// </summary>
    Task<ParsedResume> ParseResumeAsync(string hhUrl, CancellationToken ct = default);
}
