/*
 * Decides whether a loaded page shows a human check, first from its URL and then from captcha-like
 * elements, so callers can stop and leave the challenge to a person.
 */
using Microsoft.Playwright;

namespace Seltefen.Core.Hh;

/// <summary>
/// Detects hh.ru human-verification (captcha / "are you human" puzzle) on a loaded page.
/// Returns true when such a challenge is visible and manual resolution is required.
/// </summary>
public static class CaptchaDetector
{
    public static async Task<bool> IsCaptchaShownAsync(IPage page)
    {
        // A challenge page is recognised by its URL or by captcha elements on the page.
        var url = page.Url;
        if (url.Contains("/captcha", StringComparison.OrdinalIgnoreCase) ||
            url.Contains("checkpoint", StringComparison.OrdinalIgnoreCase))
            return true;

        try
        {
            // Matches any element whose data-qa starts with captcha, any element whose class
            // contains captcha, or a recaptcha or cloudflare iframe; one match is enough.
            var count = await page.Locator("[data-qa^='captcha'], [class*='captcha'], iframe[src*='recaptcha'], iframe[src*='cloudflare']").CountAsync();
            return count > 0;
        }
        catch
        {
            // Any locator failure is reported as no captcha, so callers never need to catch here.
            return false;
        }
    }
}
