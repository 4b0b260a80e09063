using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Seltefen.App.Services;
using Seltefen.Core.Api;
using Seltefen.Core.Auth;
using Seltefen.Stubs;
using Xunit;

namespace Seltefen.Tests;

/// <summary>
/// The program's container, built by its own registration method against fresh stand-ins, with
/// only the Windows-only token storage and the WPF dialogs replaced.
/// </summary>
public sealed class TestProgram : IAsyncDisposable
{
    public required StubServer Stub { get; init; }
    public required IHost Host { get; init; }
    public IServiceProvider Services => Host.Services;
    public required MemoryTokenStorage Tokens { get; init; }
    public required FakeDialogs Dialogs { get; init; }
    private bool OwnsStub { get; init; }

    public IApiClient Api => Get<IApiClient>();
    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>A given stand-in stays up after this program, as the backend does after a restart.</summary>
    public static async Task<TestProgram> StartAsync(bool signIn = true, StubServer? stub = null)
    {
        var ownsStub = stub is null;
        stub ??= await StubServer.StartAsync();
        var builder = Microsoft.Extensions.Hosting.Host.CreateApplicationBuilder();
        builder.Logging.ClearProviders();
        var services = builder.Services.AddSeltefen(new AppSettings { ApiBaseUrl = stub.BackendUrl });
        var tokens = new MemoryTokenStorage();
        var dialogs = new FakeDialogs();
        services.AddSingleton<ITokenStorage>(tokens);
        services.AddSingleton<IDialogService>(dialogs);
        var program = new TestProgram { Stub = stub, Host = builder.Build(), Tokens = tokens, Dialogs = dialogs, OwnsStub = ownsStub };
        if (signIn)
        {
            const string redirect = "http://127.0.0.1:9/";
            await program.Api.OauthLoginAsync(OauthProvider.Google, await program.IssueCodeAsync("/o/oauth2/v2/auth", redirect), redirect);
        }
        return program;
    }

    /// <summary>The system browser, for sign-in and payment pages, is its stand-in.</summary>
    static TestProgram()
    {
        Environment.SetEnvironmentVariable("PATH", RepoPath("stubs", "system-browser") + ":" + Environment.GetEnvironmentVariable("PATH"));
    }

    public static async Task Until(Func<bool> done, int seconds = 60)
    {
        for (var end = DateTime.UtcNow.AddSeconds(seconds); !done(); await Task.Delay(250))
            Assert.True(DateTime.UtcNow < end, "timed out");
    }

    /// <summary>A path in the repository, found upwards from the test binaries.</summary>
    public static string RepoPath(params string[] parts)
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent!;
        return Path.Combine([dir.FullName, .. parts]);
    }

    /// <summary>Asks the sign-in stand-in's authorize page for a code, as a browser would.</summary>
    public async Task<string> IssueCodeAsync(string authorizePath, string redirectUri)
    {
        using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        var reply = await http.GetAsync($"{Stub.BackendUrl}{authorizePath}?response_type=code&client_id=test&redirect_uri={Uri.EscapeDataString(redirectUri)}");
        Assert.Equal(HttpStatusCode.Redirect, reply.StatusCode);
        return reply.Headers.Location!.Query.Split("code=")[1];
    }

    /// <summary>
    /// Points the browser wrapper at this program's hh.ru stand-in, and lets its login page go
    /// through as the person at the window would.
    /// </summary>
    public TestProgram WithHh()
    {
        Environment.SetEnvironmentVariable("SELTEFEN_HH_STUB_PORT", new Uri(Stub.HhUrl).Port.ToString());
        Stub.Hh.ApproveLogins = true;
        return this;
    }

    public BackendState.User User => Stub.Backend.Users.Values.Single();

    public async ValueTask DisposeAsync()
    {
        await ((IAsyncDisposable)Host).DisposeAsync();
        if (OwnsStub) await Stub.DisposeAsync();
    }
}

public sealed class MemoryTokenStorage : ITokenStorage
{
    public string? RefreshToken { get; private set; }
    public Task<string?> LoadRefreshTokenAsync(CancellationToken ct = default) => Task.FromResult(RefreshToken);
    public Task SaveRefreshTokenAsync(string refreshToken, CancellationToken ct = default) { RefreshToken = refreshToken; return Task.CompletedTask; }
    public Task ClearAsync(CancellationToken ct = default) { RefreshToken = null; return Task.CompletedTask; }
}

public sealed class FakeDialogs : IDialogService
{
    public bool ConfirmAnswer { get; set; }
    public Task<bool> ShowCreateStrategyAsync() => Task.FromResult(false);
    public bool Confirm(string title, string message) => ConfirmAnswer;
    public void Info(string title, string message) { }
}
