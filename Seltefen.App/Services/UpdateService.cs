using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Velopack;
using Velopack.Locators;
using Velopack.Sources;

namespace Seltefen.App.Services;

/// <summary>
/// Polls the update feed on a schedule and downloads any newer Velopack build in the
/// background. The downloaded update is applied on the next normal app exit (Velopack
/// patches the running files and restarts the new build).
///
/// Designed to never crash the app: every operation is wrapped in try/catch and logs
/// on failure. This is intentional — a transient network hiccup shouldn't bring down
/// the user's session.
///
/// The feed URL is hardcoded. If it ever moves, change <see cref="UpdateFeedUrl"/> here
/// and ship a new build.
/// </summary>
public sealed class UpdateService : BackgroundService
{
    /// <summary>Velopack update feed.</summary>
    private const string UpdateFeedUrl = "https://updates.jobfeed.example/";

    /// <summary>How often to poll the feed for new releases.</summary>
    private static readonly TimeSpan PollInterval = TimeSpan.FromHours(1);

    /// <summary>How long to wait after host start before the first check, so we don't
    /// race with login / strategy bootstrap.</summary>
    private static readonly TimeSpan FirstCheckDelay = TimeSpan.FromSeconds(30);

    private readonly IHostApplicationLifetime _lifetime;
    private readonly ILogger<UpdateService> _log;
    private UpdateInfo? _pending;

    public UpdateService(
        IHostApplicationLifetime lifetime,
        ILogger<UpdateService> log)
    {
        _lifetime = lifetime;
        _log = log;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Wait for app startup to settle before the first check.
        try { await Task.Delay(FirstCheckDelay, stoppingToken); }
        catch (OperationCanceledException) { return; }

        // When the host announces it's stopping, hand any downloaded update to Velopack
        // so it is applied once the app has exited and the new version is restarted.
        _lifetime.ApplicationStopping.Register(() =>
        {
            try
            {
                // Nothing was downloaded this session, so exit goes ahead without an update.
                if (_pending is null) return;
                var mgr = CreateManager();
                _log.LogInformation("Applying pending update {Ver} on exit", _pending.TargetFullRelease.Version);
                // Velopack waits for this process to exit before applying. A null restartArgs
                // restarts the new build with no arguments.
                mgr.WaitExitThenApplyUpdates(_pending, restartArgs: null);
            }
            catch (Exception ex)
            {
                _log.LogWarning(ex, "Failed to apply pending update on exit");
            }
        });

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // Cancellation ends polling. Any other error is logged and retried after
                // PollInterval.
                await CheckOnceAsync(stoppingToken);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex)
            {
                _log.LogWarning(ex, "Update check failed (will retry)");
            }

            try { await Task.Delay(PollInterval, stoppingToken); }
            catch (OperationCanceledException) { break; }
        }
    }

    private async Task CheckOnceAsync(CancellationToken ct)
    {
        // A fresh manager on every check; it holds no state between polls.
        var mgr = CreateManager();

        // A build that isn't installed through Velopack has nothing to update; treat it
        // as "no update available".
        if (!mgr.IsInstalled)
        {
            _log.LogDebug("Velopack not installed (running from build output)");
            return;
        }

        var info = await mgr.CheckForUpdatesAsync().ConfigureAwait(false);
        if (info is null)
        {
            _log.LogDebug("No updates available");
            return;
        }

        _log.LogInformation("Update available: {Ver} → downloading", info.TargetFullRelease.Version);
        await mgr.DownloadUpdatesAsync(info, cancelToken: ct).ConfigureAwait(false);
        // Set only after the download finishes, so the exit hook never sees a half-downloaded
        // update. A later check replaces it with the newer release.
        _pending = info;
        _log.LogInformation("Update {Ver} downloaded, will be applied on next exit", info.TargetFullRelease.Version);
    }

    /// <summary>Builds an UpdateManager pointed at the update feed.</summary>
    private static UpdateManager CreateManager()
    {
        // Each manager reads the fixed feed at UpdateFeedUrl.
        var source = new SimpleWebSource(UpdateFeedUrl);
        return new UpdateManager(source);
    }
}
