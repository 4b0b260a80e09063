using Seltefen.Api;
using Seltefen.Core.Api;
using Seltefen.Core.Hh;
using Seltefen.Core.Models;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Seltefen.App.Services;

/// <summary>
/// <see cref="BackgroundService"/> that drives every enabled+paid strategy. On each tick:
///
///   1. <c>GET /api/strategies</c> — owner's settings + carts.
///   2. For each enabled strategy whose <c>IsPaidAndRunning</c> is true, for each source:
///        a. Scrape one batch of vacancy cards from the HH search page.
///        b. In <see cref="StartMode.OnlyNew"/> mode while the seed pass is pending,
///           send the cards to the server as ignored and move on to the next source.
///        c. Otherwise <c>POST /api/strategies/{id}/check-batch</c> with the cards.
///        d. For each returned vacancy classified <see cref="VacancyAction.Process"/>:
///           - Reserve a daily slot with the server.
///           - Hand off to <see cref="HhResponder"/> to do the actual click + letter.
///           - Confirm the final HH status with the server.
///      After all sources, a pending seed pass is marked complete.
///   3. Sleep until the next tick.
///
/// Tick cadence is intentionally coarse (2 minutes).
/// </summary>
public sealed class StrategyRunner : BackgroundService
{
    /// <summary>How long to wait between full strategy ticks.</summary>
    private static readonly TimeSpan IdleDelay = TimeSpan.FromMinutes(2);

    /// <summary>Number of vacancy cards to scrape per source in one round.</summary>
    private const int BatchSize = 30;

    private readonly IApiClient _api;
    private readonly IHhSession _hh;
    private readonly HhSearchPage _searchPage;
    private readonly HhResponder _responder;
    private readonly ILogger<StrategyRunner> _log;

    public StrategyRunner(
        IApiClient api,
        IHhSession hh,
        HhSearchPage searchPage,
        HhResponder responder,
        ILogger<StrategyRunner> log)
    {
        _api = api;
        _hh = hh;
        _searchPage = searchPage;
        _responder = responder;
        _log = log;
    }

    /// <summary>
    /// One failed tick is logged and the loop still waits IdleDelay and tries again, so a single
    /// error never stops the service.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Wait for the login flow and any other startup work to settle.
        await Task.Delay(TimeSpan.FromSeconds(15), stoppingToken);

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // A cancellation inside a tick is swallowed here; the Task.Delay below then throws
                // on the same token and breaks the loop.
                await TickAsync(stoppingToken);
            }
            catch (OperationCanceledException)
            {
                // host shutting down — the delay below ends the loop
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "StrategyRunner tick failed");
            }

            try { await Task.Delay(IdleDelay, stoppingToken); }
            catch (OperationCanceledException) { break; }
        }
    }

    private async Task TickAsync(CancellationToken ct)
    {
        // Without a session every API call would fail, so the tick ends here and the next one
        // retries.
        if (_api.CurrentSession is null)
        {
            // Not logged in — nothing to do.
            return;
        }

        IReadOnlyList<StrategyModel> strategies;
        try
        {
            strategies = await _api.ListStrategiesAsync(ct);
        }
        catch (Exception ex)
        {
            _log.LogWarning(ex, "Failed to fetch strategies for runner");
            return;
        }

        // Both flags must be true; a disabled strategy or one that isn't paid and running is never
        // touched.
        var active = strategies.Where(s => s.IsEnabled && s.IsPaidAndRunning).ToList();
        if (active.Count == 0)
        {
            _log.LogDebug("No enabled+paid strategies, idle");
            return;
        }

        foreach (var s in active)
        {
            // Checked between strategies so shutdown doesn't wait for the rest of the list.
            ct.ThrowIfCancellationRequested();
            try
            {
                // Each strategy is isolated: any failure, including HhDailyLimitReachedException,
                // is logged and the next strategy still runs. Cancellation is rethrown so it
                // reaches ExecuteAsync.
                await ProcessStrategyAsync(s, ct);
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex)
            {
                _log.LogError(ex, "Strategy {Id} ({Name}) processing failed", s.Id, s.Name);
            }
        }
    }

    private async Task ProcessStrategyAsync(StrategyModel s, CancellationToken ct)
    {
        if (s.Sources.Count == 0)
        {
            _log.LogDebug("Strategy {Id} has no sources", s.Id);
            return;
        }

        // One browser context serves every source and every apply of this strategy.
        var context = await _hh.AcquireContextAsync(ct);

        // Worked once per strategy. For example, Aggressive gives 8 s, so 10 applies add about 80 s of
        // pauses.
        var betweenAppliesDelay = DelayForIntensity(s.Intensity);
        foreach (var src in s.Sources)
        {
            ct.ThrowIfCancellationRequested();
            var cards = await _searchPage.ScrapeAsync(context, src.Url, BatchSize, ct);
            // A source with no cards is skipped and doesn't hold back the seed-complete call
            // below.
            if (cards.Count == 0) continue;

            // OnlyNew + seed pending: ignore-only so we don't apply to historical jobs.
            if (s.StartMode == StartMode.OnlyNew && s.SeedCompletedAt is null)
            {
                _log.LogInformation("Seed pass for strategy {Id}: {Count} vacancies → ignore",
                    s.Id, cards.Count);
                // Only vacancy ids go to the server in the seed pass; no check-batch call and no
                // applies happen for this source.
                await _api.SeedIgnoreVacanciesAsync(s.Id,
                    cards.Select(c => c.VacancyId).ToList(), ct);
                continue;
            }

            // The server decides the action per vacancy; only its Process decisions lead to a
            // response.
            var batchResult = await _api.CheckVacanciesBatchAsync(s.Id, cards, ct);

            // Build a vacancy_id → card lookup once; we need it for the responder.
            var byId = cards.ToDictionary(c => c.VacancyId);

            foreach (var decision in batchResult.Actions)
            {
                ct.ThrowIfCancellationRequested();

                // Skip anything that isn't Process, has no resume to send, or whose card isn't in
                // this batch.
                if (decision.Action != VacancyAction.Process) continue;
                if (decision.ResumeId is null) continue;
                if (!byId.TryGetValue(decision.VacancyId, out var card)) continue;

                // May throw HhDailyLimitReachedException, which ends this strategy's remaining
                // decisions and sources for this tick.
                await ApplyToVacancyAsync(s, card, decision.ResumeId.Value, context, ct);

                // Pace out applies to avoid bursting the same HH session.
                await Task.Delay(betweenAppliesDelay, ct);
            }
        }

        // Mark this strategy's seed pass as complete once every source has been ignored.
        if (s.StartMode == StartMode.OnlyNew && s.SeedCompletedAt is null)
        {
            // If this call fails the seed stays pending, so the next tick runs the ignore-only
            // pass again.
            try
            {
                await _api.SeedCompleteStrategyAsync(s.Id, ct);
                _log.LogInformation("Strategy {Id} seed complete", s.Id);
            }
            catch (Exception ex)
            {
                _log.LogWarning(ex, "Failed to mark seed complete for {Id}", s.Id);
            }
        }
    }

    private async Task ApplyToVacancyAsync(StrategyModel s, VacancyCardSummary card, long resumeId,
        Microsoft.Playwright.IBrowserContext context, CancellationToken ct)
    {
        // 1. Reserve a slot with the server. This is the cap enforcement point.
        AppliedIntent intent;
        try
        {
            // Any failure here returns without applying. There is no intent to confirm, so nothing
            // is clicked on HH.
            intent = await _api.IssueIntentAsync(s.Id, card.VacancyId, resumeId,
                card.Title, card.Employer, card.Url, ct);
        }
        catch (ApiException ex) when (ex.ErrorCode == "limit_exceeded")
        {
            _log.LogInformation("Daily limit reached for strategy {Id}", s.Id);
            return;
        }
        catch (Exception ex)
        {
            _log.LogWarning(ex, "issue_intent failed for {VacId}", card.VacancyId);
            return;
        }

        // 2. Resolve the letter — static text from the strategy, or a fresh LLM
        //    letter when LetterMode == LLM. LLM failures fall back to "no letter" rather
        //    than blocking the apply.
        string? letter = null;
        // Any other LetterMode leaves letter null, so the response goes out without a letter.
        switch (s.LetterMode)
        {
            case LetterMode.Static:
                letter = s.StaticLetter;
                break;
            case LetterMode.Llm:
                // Only ApiException falls back to no letter; any other exception aborts this apply
                // after the slot was reserved.
                try
                {
                    letter = await _api.GenerateLlmLetterAsync(s.Id, resumeId,
                        card.VacancyId, card.Title ?? "", card.Employer, card.Url, ct);
                }
                catch (ApiException ex)
                {
                    _log.LogWarning("LLM letter generation failed for vacancy {VacId}: {Code} {Msg}",
                        card.VacancyId, ex.ErrorCode, ex.Message);
                    letter = null;
                }
                break;
        }

        // 3. Perform the actual response on HH.
        var result = await _responder.ApplyAsync(context, card.Url, letter, ct);

        // 4. Confirm with the server.
        var finalStatus = MapOutcome(result.Outcome);
        try
        {
            // A failed confirm is only logged; the response on HH has already been made and isn't
            // undone.
            await _api.ConfirmAppliedAsync(intent.IntentId, finalStatus, card.Title,
                card.Employer, card.Url, result.Note, result.LetterUsed, ct);
        }
        catch (Exception ex)
        {
            _log.LogWarning(ex, "confirm_applied failed for intent {IntentId}", intent.IntentId);
        }

        // Thrown after the confirm so the server still records HhLimit for this intent.
        if (result.Outcome == ResponseOutcome.HhLimit)
        {
            // HH says we've hit the daily cap — stop processing this strategy's pending
            // batch so we don't burn through the rest with guaranteed failures.
            throw new HhDailyLimitReachedException();
        }
    }

    /// <summary>
    /// CaptchaRequired and any outcome not listed are reported to the server as Error.
    /// </summary>
    private static ApplyStatus MapOutcome(ResponseOutcome o) => o switch
    {
        ResponseOutcome.Applied => ApplyStatus.Applied,
        ResponseOutcome.AlreadyApplied => ApplyStatus.AlreadyApplied,
        ResponseOutcome.SkippedTest => ApplyStatus.SkippedTest,
        ResponseOutcome.SkippedLetter => ApplyStatus.SkippedLetter,
        ResponseOutcome.SkippedRedirect => ApplyStatus.SkippedRedirect,
        ResponseOutcome.HhLimit => ApplyStatus.HhLimit,
        ResponseOutcome.CaptchaRequired => ApplyStatus.Error,
        _ => ApplyStatus.Error,
    };

    /// <summary>
    /// Intensity → inter-apply delay. The runner pauses by exactly that much between
    /// vacancies.
    /// </summary>
    private static TimeSpan DelayForIntensity(IntensityMode m) => m switch
    {
        IntensityMode.Calm => TimeSpan.FromSeconds(45),
        IntensityMode.Moderate => TimeSpan.FromSeconds(20),
        IntensityMode.Aggressive => TimeSpan.FromSeconds(8),
        IntensityMode.Ultra => TimeSpan.FromSeconds(3),
        // Any other mode gets a mid-range pause.
        _ => TimeSpan.FromSeconds(30),
    };
}

/// <summary>Sentinel for the inner loop so the outer one can stop applying.</summary>
internal sealed class HhDailyLimitReachedException : Exception
{
    /// <summary>
    /// Carries no message or data; only its type matters to callers.
    /// </summary>
    public HhDailyLimitReachedException() { }
}
