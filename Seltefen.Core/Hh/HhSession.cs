/*
 * Keeps one shared Playwright browser context signed in to hh.ru and reads the user's CVs through
 * it. Every public read first calls EnsureSignedInAsync, which, under a one-at-a-time lock, either
 * reuses the context, confirms a headless one, or opens a headed window for manual login and then
 * relaunches headless. ListMyResumesAsync and ParseResumeAsync each open a fresh page in the
 * shared context, scrape it with fallback selectors and close the page in finally. After
 * ShutdownAsync the next call signs in again.
 */
using Seltefen.Core.Browser;
using Microsoft.Extensions.Logging;
using Microsoft.Playwright;
using System.Text.RegularExpressions;

namespace Seltefen.Core.Hh;

/// <summary>
/// Uses Playwright to drive hh.ru UI with a browser context.
/// 
/// First call to EnsureSignedInAsync() without a valid session opens a headed browser window where
/// the user logs in manually. Subsequent calls reuse the established session.
/// </summary>
public sealed class HhSession : IHhSession, IAsyncDisposable
{
    private const string HhBase = "https://hh.ru";
    private const string LoggedInProbeUrl = "https://hh.ru/applicant/resumes";
    private static readonly Regex ResumeIdRegex = new(@"hh\.ru/resume/([A-Za-z0-9]+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    private readonly PlaywrightBrowserFactory _factory;
    private readonly ILogger<HhSession> _log;
    /// <summary>
    /// The fast path in EnsureSignedInAsync needs both of these set; ShutdownAsync clears both.
    /// </summary>
    private IBrowserContext? _context;
    private bool _signedIn;
    /// <summary>
    /// Serializes sign-in, so concurrent callers wait for the first caller's login rather than each
    /// opening its own window.
    /// </summary>
    private readonly SemaphoreSlim _ensureLock = new(1, 1);

    public HhSession(PlaywrightBrowserFactory factory, ILogger<HhSession> log)
    {
        _factory = factory;
        _log = log;
    }

    public async Task EnsureSignedInAsync(CancellationToken ct = default)
    {
        // The wait sits outside the try, so Release runs only once the lock is actually held.
        await _ensureLock.WaitAsync(ct);
        try
        {
            if (_signedIn && _context is not null) return;

            await EnsureContextAsync(headed: false, ct);

            if (await ProbeSignedInAsync(ct))
            {
                _signedIn = true;
                _log.LogInformation("hh.ru session restored from saved cookies");
                return;
            }

            _log.LogInformation("hh.ru session not found, opening interactive login");
            // EnsureContextAsync keeps any existing context whatever its mode, so the headless one
            // must be closed before a headed one can launch.
            await DisposeContextAsync();
            await EnsureContextAsync(headed: true, ct);
            await WaitForUserLoginAsync(ct);
            await DisposeContextAsync();
            // _signedIn is then set without probing again, so it rests on the new headless context
            // sharing the login made in the headed one.
            await EnsureContextAsync(headed: false, ct);
            _signedIn = true;
            _log.LogInformation("hh.ru session established");
        }
        finally
        {
            _ensureLock.Release();
        }
    }

    public async Task<IBrowserContext> AcquireContextAsync(CancellationToken ct = default)
    {
        await EnsureSignedInAsync(ct);
        // After EnsureSignedInAsync returns, _context is set, because every path through it either
        // launches a context or returns early only when one exists.
        return _context!;
    }

    public async Task<IReadOnlyList<HhResumeSummary>> ListMyResumesAsync(CancellationToken ct = default)
    {
        await EnsureSignedInAsync(ct);
        var page = await _context!.NewPageAsync();
        try
        {
            await page.GotoAsync(LoggedInProbeUrl, new PageGotoOptions
            {
                WaitUntil = WaitUntilState.DOMContentLoaded,
                Timeout = 30000,
            });

            var result = new List<HhResumeSummary>();

            var cards = page.Locator("a[data-qa='resume-title-link'], a[data-qa='resume-card-title']");
            var fallbackLinks = page.Locator("a[href*='/resume/']");
            var primary = cards;
            // If neither card selector matches, the page falls back to any link whose href
            // contains "/resume/".
            if (await primary.CountAsync() == 0) primary = fallbackLinks;

            var count = await primary.CountAsync();
            var seen = new HashSet<string>();
            for (var i = 0; i < count; i++)
            {
                var link = primary.Nth(i);
                var href = await link.GetAttributeAsync("href");
                if (string.IsNullOrEmpty(href)) continue;
                // The href must contain "/resume/" on hh.ru, site-relative or not, to give an id;
                // any other href is skipped on the next line.
                var (hhUrl, hhResumeId) = NormalizeResumeUrl(href);
                if (hhResumeId is null) continue;
                // A CV can have several links on the page, so duplicates are dropped by id,
                // keeping the first link's text as its title.
                if (!seen.Add(hhResumeId)) continue;

                var title = (await link.TextContentAsync())?.Trim();
                if (string.IsNullOrWhiteSpace(title)) title = "Резюме";

                result.Add(new HhResumeSummary(hhResumeId, hhUrl, title));
            }
            return result;
        }
        finally
        {
            await page.CloseAsync();
        }
    }

    public async Task<ParsedResume> ParseResumeAsync(string hhUrl, CancellationToken ct = default)
    {
        await EnsureSignedInAsync(ct);
        var hhResumeId = ExtractResumeId(hhUrl);
        var page = await _context!.NewPageAsync();
        try
        {
            await page.GotoAsync(hhUrl, new PageGotoOptions
            {
                WaitUntil = WaitUntilState.DOMContentLoaded,
                Timeout = 30000,
            });

            // Each selector returns null when it is missing or blank, so the chain ends at a
            // placeholder title.
            var title = await TryTextAsync(page, "[data-qa='resume-block-title-position']")
                ?? await TryTextAsync(page, "h1.resume-block__title-text")
                ?? "Резюме";

            var keywords = new List<string>();
            try
            {
                // The comma makes this a CSS union, so tags from either markup are collected in
                // document order.
                var tags = page.Locator("[data-qa='bloko-tag__text'], .bloko-tag__section_text");
                var n = await tags.CountAsync();
                for (var i = 0; i < n; i++)
                {
                    var kw = (await tags.Nth(i).TextContentAsync())?.Trim();
                    if (!string.IsNullOrEmpty(kw)) keywords.Add(kw);
                }
            }
            catch
            {
                // best-effort; keywords are useful but not required
            }

            var fullText = await TryTextAsync(page, ".resume-applicant, .resume-wrapper, main") ?? "";
            // Caps the text at 50,000 characters; for example, a 62,000-character page keeps its
            // first 50,000.
            if (fullText.Length > 50_000) fullText = fullText[..50_000];

            var skillsBlock = await TryTextAsync(page, "[data-qa='resume-block-skills-content']");

            return new ParsedResume(hhUrl, hhResumeId, title, keywords, fullText, skillsBlock);
        }
        finally
        {
            await page.CloseAsync();
        }
    }

    public async Task ShutdownAsync(CancellationToken ct = default)
    {
        await DisposeContextAsync();
        // Clearing the flag makes the next EnsureSignedInAsync launch and probe a fresh context.
        _signedIn = false;
    }

    public async ValueTask DisposeAsync()
    {
        await DisposeContextAsync();
        _ensureLock.Dispose();
    }

    // ==== internals ====

    private async Task EnsureContextAsync(bool headed, CancellationToken ct)
    {
        if (_context is not null) return;
        _context = await _factory.LaunchAsync(headed, ct);
    }

    private async Task DisposeContextAsync()
    {
        if (_context is not null)
        {
            // Close errors are swallowed and the field is always cleared, so a broken context
            // never blocks a relaunch.
            try { await _context.CloseAsync(); } catch { }
            _context = null;
        }
    }

    /// <summary>Open hh.ru/applicant/resumes and confirm we are not redirected to a login page.</summary>
    private async Task<bool> ProbeSignedInAsync(CancellationToken ct)
    {
        var page = await _context!.NewPageAsync();
        try
        {
            await page.GotoAsync(LoggedInProbeUrl, new PageGotoOptions
            {
                WaitUntil = WaitUntilState.DOMContentLoaded,
                Timeout = 15000,
            });
            // Any navigation failure or the 15-second timeout falls to the catch and counts as
            // signed out, which triggers the interactive login.
            var url = page.Url;
            // hh.ru redirects unauthorized users to /account/login or /auth/signup
            return !url.Contains("/account/login") && !url.Contains("/auth/") && !url.Contains("/applicant/login");
        }
        catch
        {
            return false;
        }
        finally
        {
            await page.CloseAsync();
        }
    }

    private async Task WaitForUserLoginAsync(CancellationToken ct)
    {
        var page = await _context!.NewPageAsync();
        await page.GotoAsync("https://hh.ru/account/login", new PageGotoOptions
        {
            WaitUntil = WaitUntilState.DOMContentLoaded,
            Timeout = 30000,
        });

        // Give the user up to 10 minutes to complete the login flow.
        var deadline = DateTimeOffset.UtcNow + TimeSpan.FromMinutes(10);
        // This polls the page URL once a second; the first URL outside the login and auth paths
        // counts as a finished login.
        while (DateTimeOffset.UtcNow < deadline && !ct.IsCancellationRequested)
        {
            await Task.Delay(1000, ct);
            var url = page.Url;
            if (!url.Contains("/account/login") && !url.Contains("/auth/"))
            {
                return;
            }
        }
        throw new TimeoutException("Пользователь не залогинился на hh.ru за 10 минут");
    }

    private static async Task<string?> TryTextAsync(IPage page, string selector)
    {
        try
        {
            // First takes the earliest match in document order, so for a union selector the first
            // matching element in the page wins.
            var loc = page.Locator(selector).First;
            if (await loc.CountAsync() == 0) return null;
            // Any timeout or error is caught below as null, so a slow or missing block never fails
            // the parse.
            var t = await loc.InnerTextAsync(new LocatorInnerTextOptions { Timeout = 3000 });
            return string.IsNullOrWhiteSpace(t) ? null : t.Trim();
        }
        catch
        {
            return null;
        }
    }

    private static string ExtractResumeId(string url)
    {
        var m = ResumeIdRegex.Match(url);
        // A URL without an id fails before any page opens.
        if (!m.Success) throw new ArgumentException($"URL не похож на hh.ru/resume/: {url}", nameof(url));
        return m.Groups[1].Value;
    }

    private static (string url, string? id) NormalizeResumeUrl(string href)
    {
        var m = ResumeIdRegex.Match(href.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? href : HhBase + href);
        // A non-matching href is passed back unchanged with a null id.
        if (!m.Success) return (href, null);
        var id = m.Groups[1].Value;
        // This rebuilds the URL on the base host, dropping any subdomain and query, so the same CV
        // always gets the same URL.
        return ($"{HhBase}/resume/{id}", id);
    }
}
