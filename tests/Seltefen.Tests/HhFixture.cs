using System.Diagnostics;
using Seltefen.Core.Browser;
using Xunit;

namespace Seltefen.Tests;

/// <summary>
/// The browser tests share one profile folder and one display, so they run one at a time: the
/// wrapper in stubs/ is the browser, the hh.ru profile lives in a temporary local-app-data folder,
/// and a headed window gets an Xvfb display when none is set.
/// </summary>
public sealed class HhFixture : IDisposable
{
    private readonly Process? _xvfb;

    public HhFixture()
    {
        Environment.SetEnvironmentVariable(PlaywrightBrowserFactory.BrowserPathVariable, TestProgram.RepoPath("stubs", "chromium-hh"));
        NewProfile();
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
        {
            // Xvfb picks a free display and writes its number once it is ready.
            _xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -screen 0 1280x1024x24 -nolisten tcp") { RedirectStandardOutput = true })!;
            Environment.SetEnvironmentVariable("DISPLAY", ":" + _xvfb.StandardOutput.ReadLine());
        }
    }

    /// <summary>Starts an empty local app data, so the next launch has no hh.ru sign-in.</summary>
    public static void NewProfile() =>
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("seltefen-").FullName);

    public void Dispose()
    {
        _xvfb?.Kill();
    }
}

[CollectionDefinition("hh")]
public sealed class HhCollection : ICollectionFixture<HhFixture>;
