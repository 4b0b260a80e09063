/*
 * Launches the Chromium-family browser that drives hh.ru. Every launch opens the same persistent
 * profile under the user's local app data, so the hh.ru sign-in made in a headed window carries
 * over to later headless launches. SELTEFEN_BROWSER_PATH names the browser executable; without it
 * the installed Edge channel is used.
 */
using Microsoft.Playwright;

namespace Seltefen.Core.Browser;

public sealed class PlaywrightBrowserFactory : IAsyncDisposable
{
    public const string BrowserPathVariable = "SELTEFEN_BROWSER_PATH";

    private IPlaywright? _playwright;

    private static string ProfileDirectory => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "АнтиХантер", "hh-profile");

    /// <summary>Headless unless <paramref name="headed"/> is set, for the interactive hh.ru login.</summary>
    public async Task<IBrowserContext> LaunchAsync(bool headed, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        _playwright ??= await Playwright.CreateAsync();
        var options = new BrowserTypeLaunchPersistentContextOptions { Headless = !headed };
        var executable = Environment.GetEnvironmentVariable(BrowserPathVariable);
        if (string.IsNullOrEmpty(executable)) options.Channel = "msedge";
        else options.ExecutablePath = executable;
        Directory.CreateDirectory(ProfileDirectory);
        return await _playwright.Chromium.LaunchPersistentContextAsync(ProfileDirectory, options);
    }

    public ValueTask DisposeAsync()
    {
        _playwright?.Dispose();
        _playwright = null;
        return ValueTask.CompletedTask;
    }
}
