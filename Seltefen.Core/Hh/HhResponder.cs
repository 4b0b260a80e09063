/*
 * Opens one vacancy in a new tab of an already logged-in context, clicks the response button and
 * sorts the result into a ResponseResult. The checks run in a fixed order: human check, then the
 * response button or an applied badge, then a redirect off hh.ru, a test mention, the daily limit,
 * and finally the modal with an optional letter and submit. Each check can return early. The tab
 * is closed in finally whatever the outcome, and Playwright errors become an Error outcome whose
 * note is the exception message.
 */
using Seltefen.Core;
using Microsoft.Extensions.Logging;
using Microsoft.Playwright;

namespace Seltefen.Core.Hh;

/// <summary>
/// Note is a short reason and is null only on a confirmed send. LetterUsed mostly means the letter
/// was typed into the form, but in the final fallback it only means a non-blank letter was passed
/// in.
/// </summary>
public sealed record ResponseResult(ResponseOutcome Outcome, bool LetterUsed, string? Note);

/// <summary>
/// Applies to hh.ru vacancies as a logged-in candidate. Handles the external-redirect guard,
/// test-task detection, the hh daily response limit and the response modal with an optional letter.
/// </summary>
public sealed class HhResponder
{
    private readonly ILogger<HhResponder> _log;

    public HhResponder(ILogger<HhResponder> log) => _log = log;

    /// <summary>
    /// Opens the vacancy page and attempts to apply using the provided context
    /// (which must already be logged in on hh.ru).
    /// </summary>
    public async Task<ResponseResult> ApplyAsync(
        IBrowserContext context,
        string vacancyUrl,
        string? letter,
        CancellationToken ct = default)
    {
        // Each call opens and owns its own page and closes it in finally, so no page leaks between
        // calls.
        var page = await context.NewPageAsync();
        try
        {
            await page.GotoAsync(vacancyUrl, new PageGotoOptions
            {
                WaitUntil = WaitUntilState.DOMContentLoaded,
                Timeout = 30_000,
            });

            if (await CaptchaDetector.IsCaptchaShownAsync(page))
                return new(ResponseOutcome.CaptchaRequired, false, "captcha shown");

            // Find the "Откликнуться" / "Отправить отклик" button (multiple selectors for safety
            // across hh.ru A/B variants: newer vacancies use data-qa="vacancy-response-link-top".)
            var responseBtn = page.Locator(
                "[data-qa='vacancy-response-link-top'], [data-qa='vacancy-response-link'], [data-qa=\"vacancy-serp__vacancy_response\"]"
            ).First;

            // Already applied indicator (hh paints a badge once you've responded)
            if (await responseBtn.CountAsync() == 0)
            {
                // Check for "Вы откликались" badge
                var applied = await page.Locator("text=/Вы\\s+откликались/i").CountAsync();
                if (applied > 0)
                    return new(ResponseOutcome.AlreadyApplied, false, "already applied (badge)");
                return new(ResponseOutcome.Error, false, "response button not found");
            }

            // Click the response button; the page will either redirect to an HH vacancy page
            // with a modal, or redirect to an external URL. Check the final URL afterwards.
            await responseBtn.ClickAsync(new LocatorClickOptions { Timeout = 10_000 });
            // Gives the click time to navigate or open the modal before the URL and contents are
            // inspected. A cancellation here throws past the PlaywrightException handler, but the
            // page still closes.
            await Task.Delay(800, ct);

            // Any final URL without hh.ru in it ends the attempt as SkippedRedirect, before any
            // form is touched.
            if (!page.Url.Contains("hh.ru", StringComparison.OrdinalIgnoreCase))
                return new(ResponseOutcome.SkippedRedirect, false, "external redirect");

            // Test-task check: the title description mentions a test
            if (await page.Locator(HhSelectors.TestRequiredTitle).CountAsync() > 0)
            {
                var titleText = await page.Locator(HhSelectors.TestRequiredTitle).First.TextContentAsync() ?? "";
                // This is a plain substring match, so a longer word that contains тест also leads
                // to a skip.
                if (titleText.Contains("тест", StringComparison.OrdinalIgnoreCase))
                    return new(ResponseOutcome.SkippedTest, false, "test required");
            }

            // hh.ru daily response limit reached
            if (await page.Locator("text=/исчерпали лимит откликов/i").CountAsync() > 0)
                return new(ResponseOutcome.HhLimit, false, "hh daily limit");

            // Generic modal: fill letter if provided, then submit
            if (await page.Locator(HhSelectors.DialogAny).First.CountAsync() > 0)
            {
                var letterUsed = false;

                // A null or blank letter skips both the toggle and the input, which leaves
                // letterUsed false.
                if (!string.IsNullOrWhiteSpace(letter))
                {
                    // Try to open letter editor first (some vacancies require "Добавить сопроводительное")
                    try
                    {
                        var letterToggle = page.Locator(HhSelectors.LetterToggle).First;
                        if (await letterToggle.CountAsync() > 0)
                            await letterToggle.ClickAsync(new LocatorClickOptions { Timeout = 3000 });
                    }
                    catch { }

                    var letterInput = page.Locator(HhSelectors.LetterInput).First;
                    if (await letterInput.CountAsync() > 0)
                    {
                        await letterInput.FillAsync(letter);
                        letterUsed = true;
                    }
                }

                // Submit button variants
                var submit = page.Locator(HhSelectors.ModalSubmit).First;

                // Returns the current letterUsed, so a letter that was filled but never sent is
                // still reported as used.
                if (await submit.CountAsync() == 0)
                    return new(ResponseOutcome.Error, letterUsed, "submit button not found in modal");

                await submit.ClickAsync(new LocatorClickOptions { Timeout = 10_000 });
                // A longer pause than after the first click, giving the server time to answer
                // before the confirmation text is checked.
                await Task.Delay(1500, ct);

                // Check for success indicator — "Отклик отправлен" in the dialog description
                if (await page.Locator(HhSelectors.ResponseSuccess).CountAsync() > 0)
                    return new(ResponseOutcome.Applied, letterUsed, null);

                // The employer requires a cover letter
                if (await page.Locator("text=/обязательно.*письмо|письмо.*обязательно/i").CountAsync() > 0)
                    return new(ResponseOutcome.SkippedLetter, false, "letter required by employer");
            }

            // No explicit confirmation found; treat as applied
            return new(ResponseOutcome.Applied, !string.IsNullOrWhiteSpace(letter), "no explicit confirmation");
        }
        catch (Exception ex) when (ex is PlaywrightException or TimeoutException)
        {
            _log.LogWarning(ex, "Playwright error while responding to {Url}", vacancyUrl);
            // Click and navigation timeouts also land here: Playwright throws them as
            // System.TimeoutException, which does not derive from PlaywrightException.
            return new(ResponseOutcome.Error, false, ex.Message);
        }
        finally
        {
            await page.CloseAsync();
        }
    }
}
