/*
 * Opens a search results page in a new tab, waits for vacancy cards and turns at most limit of
 * them into VacancyCardSummary records. Each card is parsed on its own, and cards that cannot be
 * read are dropped without failing the scrape. If no card appears within the wait, the result is
 * an empty list. The tab is closed in finally on every path.
 */
using Seltefen.Core.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Playwright;
using System.Text.RegularExpressions;

namespace Seltefen.Core.Hh;

/// <summary>
/// Loads and scrapes the hh.ru vacancy search results page using Playwright.
/// </summary>
public sealed class HhSearchPage
{
    /// <summary>
    /// Captures the digits after /vacancy/ as the ID; for example, /vacancy/123?from=serp gives
    /// 123.
    /// </summary>
    private static readonly Regex VacancyIdRegex = new(
        @"/vacancy/(\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private readonly IHhSession _session;
    private readonly ILogger<HhSearchPage> _log;

    public HhSearchPage(IHhSession session, ILogger<HhSearchPage> log)
    {
        _session = session;
        _log = log;
    }

    public async Task<IReadOnlyList<VacancyCardSummary>> ScrapeAsync(
        IBrowserContext context,
        string searchUrl,
        int limit = 50,
        CancellationToken ct = default)
    {
        var page = await context.NewPageAsync();
        try
        {
            await page.GotoAsync(searchUrl, new PageGotoOptions
            {
                WaitUntil = WaitUntilState.DOMContentLoaded,
                Timeout = 30_000,
            });

            // Wait for vacancy cards to appear
            try
            {
                // Attached rather than visible is enough, because only the DOM is read and not the
                // rendered layout.
                await page.WaitForSelectorAsync(
                    HhSelectors.Card,
                    new PageWaitForSelectorOptions { Timeout = 10_000, State = WaitForSelectorState.Attached });
            }
            catch (System.TimeoutException)
            {
                _log.LogInformation("hh.ru search returned no cards: {Url}", searchUrl);
                // A timeout is treated as an empty search, not an error, so callers get an empty
                // list.
                return Array.Empty<VacancyCardSummary>();
            }

            var cards = page.Locator(HhSelectors.Card);
            // Cards past the limit are never read; for example, 80 cards with the default limit
            // give 50 passes, and a limit of zero reads nothing.
            var count = Math.Min(await cards.CountAsync(), limit);
            var result = new List<VacancyCardSummary>(count);

            for (var i = 0; i < count; i++)
            {
                // Checked once per card; a cancellation throws and discards the cards already
                // collected, while finally still closes the page.
                ct.ThrowIfCancellationRequested();

                var card = cards.Nth(i);
                var summary = await ExtractCardAsync(card);
                // The result can be shorter than count, because cards without a usable link or ID
                // are skipped.
                if (summary is not null)
                    result.Add(summary);
            }

            _log.LogInformation("Scraped {Count} cards from {Url}", result.Count, searchUrl);
            return result;
        }
        finally
        {
            await page.CloseAsync();
        }
    }

    /// <summary>
    /// Returns null rather than throwing when a card lacks a title link, an href or a vacancy ID,
    /// or when any locator call fails.
    /// </summary>
    private static async Task<VacancyCardSummary?> ExtractCardAsync(ILocator card)
    {
        try
        {
            // Title link → vacancy URL + ID
            var titleLink = card.Locator(HhSelectors.TitleLink).First;
            if (await titleLink.CountAsync() == 0)
                return null;

            var href = await titleLink.GetAttributeAsync("href");
            if (string.IsNullOrEmpty(href))
                return null;

            var m = VacancyIdRegex.Match(href);
            if (!m.Success)
                return null;

            var vacancyId = m.Groups[1].Value;
            var absUrl = href.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? href : "https://hh.ru" + href;

            var titleText = await titleLink.TextContentAsync();
            var title = titleText?.Trim() ?? "";

            // The employer is optional: a missing element or a lookup error leaves it null without
            // dropping the card.
            string? employer = null;
            try
            {
                var employerLoc = card.Locator(HhSelectors.Employer).First;
                if (await employerLoc.CountAsync() > 0)
                {
                    var empText = await employerLoc.TextContentAsync();
                    employer = empText?.Trim();
                }
            }
            catch { /* not critical */ }

            return new VacancyCardSummary(vacancyId, absUrl, title, employer);
        }
        catch
        {
            return null;
        }
    }
}
