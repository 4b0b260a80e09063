using System.Windows;
using Seltefen.App.ViewModels;
using Seltefen.App.Views;
using Seltefen.Core.Api;
using Seltefen.Core.Hh;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Seltefen.App;

/// <summary>
/// Starts the host, restores the stored session or shows the login window, and switches between
/// the login and the shell as the user signs in and out.
/// </summary>
public sealed class App : Application
{
    private readonly IHost _host;
    private Window? _current;

    public App(IHost host)
    {
        _host = host;
        ShutdownMode = ShutdownMode.OnExplicitShutdown;
    }

    private IServiceProvider Services => _host.Services;

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        await _host.StartAsync();
        var restored = false;
        try
        {
            restored = await Services.GetRequiredService<IApiClient>().TryRestoreSessionAsync();
        }
        catch (Exception ex)
        {
            Services.GetRequiredService<ILogger<App>>().LogWarning(ex, "Session restore failed");
        }
        if (restored) await ShowShellAsync();
        else ShowLogin();
    }

    private void ShowLogin()
    {
        var vm = Services.GetRequiredService<LoginViewModel>();
        var window = new LoginWindow(vm);
        EventHandler<Seltefen.Core.Auth.AuthSession>? onLoggedIn = null;
        onLoggedIn = async (_, _) =>
        {
            vm.LoggedIn -= onLoggedIn;
            await ShowShellAsync();
        };
        vm.LoggedIn += onLoggedIn;
        Show(window);
    }

    private async Task ShowShellAsync()
    {
        var vm = Services.GetRequiredService<ShellViewModel>();
        var window = new ShellWindow(vm);
        EventHandler? onLoggedOut = null;
        onLoggedOut = (_, _) =>
        {
            vm.LoggedOut -= onLoggedOut;
            ShowLogin();
        };
        vm.LoggedOut += onLoggedOut;
        Show(window);
        await vm.InitializeAsync(CancellationToken.None);
    }

    /// <summary>Replaces the current window; closing the current one by hand quits the app.</summary>
    private void Show(Window window)
    {
        var previous = _current;
        _current = window;
        MainWindow = window;
        window.Closed += (_, _) => { if (_current == window) Shutdown(); };
        window.Show();
        previous?.Close();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Off the UI thread, so continuations don't wait on the dispatcher that is blocked here.
        Task.Run(async () =>
        {
            await _host.StopAsync(TimeSpan.FromSeconds(5));
            await Services.GetRequiredService<IHhSession>().ShutdownAsync();
        }).GetAwaiter().GetResult();
        base.OnExit(e);
    }
}
