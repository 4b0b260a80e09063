/*
 * Gathers the CSS selectors and text markers a Playwright page uses to read vacancy cards on the
 * search page and drive the one-click response dialog. Selectors use data-qa attribute matches,
 * comma-separated alternatives that match any listed form, and Playwright's :has-text
 * pseudo-class. The plain strings for the dialog title, the country warning and the daily limit
 * are text fragments to look for, not selectors.
 */
namespace Seltefen.Core.Hh;

/// <summary>
/// CSS-селекторы HH.ru выдачи и диалога «Отклик в один клик».
///
/// Не использовать <c>span.serp-item__title-link</c> — на реальных страницах span-классов нет, только data-qa.
/// </summary>
public static class HhSelectors
{
    /// <summary>
    /// Card, title link and employer all match by data-qa attribute alone.
    /// </summary>
    public const string Card = "[data-qa=\"vacancy-serp__vacancy\"]";
    public const string TitleLink = "a[data-qa=\"serp-item__title\"]";
    public const string Employer = "[data-qa=\"vacancy-serp__vacancy-employer\"]";

    /// <summary>href ведёт на /applicant/vacancy_response со всеми параметрами.</summary>
    public const string ResponseButton = "[data-qa=\"vacancy-serp__vacancy_response\"]";

    /// <summary>Диалог отклика: любой из вариантов разметки модалки.</summary>
    public const string DialogAny = "[role=\"dialog\"], .bloko-modal, .bloko-modal-content";

    /// <summary>Заголовок «Отклик на вакансию».</summary>
    public const string ResponseDialogMarker = "Отклик на вакансию";

    /// <summary>После отправки в диалоге появляется «Отклик отправлен».</summary>
    public const string ResponseSuccess = "#dialog-description:has-text(\"Отклик отправлен\")";

    public const string LetterInput = "[data-qa=\"vacancy-response-popup-form-letter-input\"]";
    public const string LetterToggle = "button:has-text(\"Добавить сопроводительное\")";
    /// <summary>
    /// Any of three submit-button variants matches, which covers the popup form and the letter
    /// form.
    /// </summary>
    public const string ModalSubmit = "[data-qa=\"vacancy-response-submit-popup\"], [data-qa=\"vacancy-response-letter-submit\"], [data-qa=\"vacancy-response-submit\"]";

    /// <summary>Заголовок диалога «Нужно пройти тест».</summary>
    public const string TestRequiredTitle = "[data-qa=\"title-description\"]";

    /// <summary>Маркер предупреждения «Вакансия в другой стране».</summary>
    public const string CountryWarningMarker = "другой стране";

    /// <summary>
    /// Фрагмент сообщения hh.ru о суточном лимите откликов.
    /// </summary>
    public const string HhDailyLimitMarker = "исчерпали лимит откликов";
}
