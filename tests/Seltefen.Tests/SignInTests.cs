/*
 * Drives sign-in, session restore, logout and token refresh through the login and shell view
 * models and the API client, built by TestProgram against an HTTP stub server. Each test checks
 * that the client's CurrentSession and the stored refresh token change together. Login stores the
 * token, and restore exchanges a stored token for a new one. Logout clears both only when the
 * server call succeeds. An expired access token is renewed before the next API call goes out.
 */
using Seltefen.App.ViewModels;
using Seltefen.Core.Auth;
using Seltefen.Stubs;
using Xunit;

namespace Seltefen.Tests;

/// <summary>Sign-in, restore, refresh and logout, through the real loopback flow and the stand-ins.</summary>
public class SignInTests
{
    /// <summary>
    /// Starts signed out so the test performs the login itself, and sets SELTEFEN_SIGNIN_STUB_URL
    /// to choose which server serves the sign-in pages, defaulting to the program's own.
    /// </summary>
    private static async Task<TestProgram> StartAsync(StubServer? signInPages = null)
    {
        var p = await TestProgram.StartAsync(signIn: false);
        Environment.SetEnvironmentVariable("SELTEFEN_SIGNIN_STUB_URL", (signInPages ?? p.Stub).BackendUrl);
        return p;
    }

    /// <summary>
    /// LoggedIn events are collected in order, so index 1 is the Yandex login, which replaces both
    /// the session and the stored refresh token.
    /// </summary>
    [Fact]
    public async Task Login_commands_sign_in_with_google_and_yandex()
    {
        await using var p = await StartAsync();
        var vm = p.Get<LoginViewModel>();
        var sessions = new List<AuthSession>();
        vm.LoggedIn += (_, s) => sessions.Add(s);

        await vm.LoginGoogleCommand.ExecuteAsync(null);
        Assert.Null(vm.ErrorMessage);
        Assert.Equal("google.user@example.com", Assert.Single(sessions).Email);
        Assert.Equal("Иван Петров", p.Api.CurrentSession!.FullName);
        Assert.Equal(p.Api.CurrentSession.Tokens.RefreshToken, p.Tokens.RefreshToken);

        await vm.LoginYandexCommand.ExecuteAsync(null);
        Assert.Equal("yandex.user@example.com", sessions[1].Email);
        Assert.Equal(sessions[1], p.Api.CurrentSession);
        Assert.Equal(sessions[1].Tokens.RefreshToken, p.Tokens.RefreshToken);
        // Once the command completes, the busy flag and status text are reset.
        Assert.Null(vm.StatusMessage);
        Assert.False(vm.IsBusy);
    }

    /// <summary>
    /// Sign-in pages come from a second server, so the code handed back was never issued by the
    /// program's backend, and the exchange fails with nothing stored.
    /// </summary>
    [Fact]
    public async Task A_code_the_stand_in_did_not_issue_ends_in_an_error_and_no_session()
    {
        await using var other = await StubServer.StartAsync();
        await using var p = await StartAsync(signInPages: other);
        var vm = p.Get<LoginViewModel>();
        var loggedIn = false;
        vm.LoggedIn += (_, _) => loggedIn = true;

        await vm.LoginGoogleCommand.ExecuteAsync(null);
        Assert.Equal("Не удалось обменять код у провайдера. Попробуйте ещё раз.", vm.ErrorMessage);
        Assert.False(loggedIn);
        Assert.Null(p.Api.CurrentSession);
        Assert.Null(p.Tokens.RefreshToken);
    }

    [Fact]
    public async Task Session_is_restored_from_a_stored_refresh_token()
    {
        await using var first = await TestProgram.StartAsync();
        // A program with empty token storage has nothing to restore from, even against the same
        // server.
        await using (var empty = await TestProgram.StartAsync(signIn: false, stub: first.Stub))
            Assert.False(await empty.Api.TryRestoreSessionAsync());

        await using var restarted = await TestProgram.StartAsync(signIn: false, stub: first.Stub);
        await restarted.Tokens.SaveRefreshTokenAsync(first.Tokens.RefreshToken!);
        Assert.True(await restarted.Api.TryRestoreSessionAsync());
        Assert.Equal("google.user@example.com", restarted.Api.CurrentSession!.Email);
        // Restoring rotates the refresh token, and the restored session authorises calls, such as
        // this new user's empty strategy list.
        Assert.NotEqual(first.Tokens.RefreshToken, restarted.Tokens.RefreshToken);
        Assert.Empty(await restarted.Api.ListStrategiesAsync());
    }

    [Fact]
    public async Task Shell_logout_clears_the_session_and_the_stored_token()
    {
        await using var p = await TestProgram.StartAsync();
        var refreshToken = p.Tokens.RefreshToken!;
        var shell = p.Get<ShellViewModel>();
        // The greeting is filled only after InitializeAsync runs.
        await shell.InitializeAsync(CancellationToken.None);
        Assert.Equal("Привет, Иван Петров", shell.GreetingText);
        var loggedOut = false;
        shell.LoggedOut += (_, _) => loggedOut = true;

        await shell.LogoutCommand.ExecuteAsync(null);
        Assert.True(loggedOut);
        Assert.Null(p.Api.CurrentSession);
        Assert.Null(p.Tokens.RefreshToken);
        // The server forgot the token too: it no longer restores a session.
        await p.Tokens.SaveRefreshTokenAsync(refreshToken);
        Assert.False(await p.Api.TryRestoreSessionAsync());
    }

    [Fact]
    public async Task Shell_logout_with_the_server_unreachable_shows_an_error_and_stays_signed_in()
    {
        // No using here, because the server is shut down mid-test to make it unreachable; a
        // program handed a server does not dispose it.
        var stub = await StubServer.StartAsync();
        await using var p = await TestProgram.StartAsync(stub: stub);
        var shell = p.Get<ShellViewModel>();
        var loggedOut = false;
        shell.LoggedOut += (_, _) => loggedOut = true;
        await stub.DisposeAsync();

        await shell.LogoutCommand.ExecuteAsync(null);
        Assert.Equal("Не удалось связаться с сервером. Проверьте интернет.", shell.ErrorMessage);
        Assert.False(loggedOut);
        Assert.NotNull(p.Api.CurrentSession);
        Assert.NotNull(p.Tokens.RefreshToken);
    }

    [Fact]
    public async Task An_expired_access_token_is_refreshed_before_the_next_call()
    {
        await using var p = await TestProgram.StartAsync(signIn: false);
        // A 30-second lifetime equals the 30-second early margin, so the new access token counts
        // as expired at once.
        p.Stub.Backend.TokenLifetimeSeconds = 30;
        const string redirect = "http://127.0.0.1:9/";
        var session = await p.Api.OauthLoginAsync(OauthProvider.Yandex, await p.IssueCodeAsync("/authorize", redirect), redirect);
        Assert.True(session.Tokens.IsAccessExpired(DateTimeOffset.UtcNow));
        AuthSession? changed = null;
        p.Api.SessionChanged += (_, s) => changed = s;

        // This call has to refresh first, which raises SessionChanged and replaces both tokens,
        // with the new refresh token saved to storage.
        Assert.Empty(await p.Api.ListResumesAsync());
        Assert.NotNull(changed);
        Assert.NotEqual(session.Tokens.AccessToken, p.Api.CurrentSession!.Tokens.AccessToken);
        Assert.Equal(p.Api.CurrentSession.Tokens.RefreshToken, p.Tokens.RefreshToken);
        Assert.NotEqual(session.Tokens.RefreshToken, p.Tokens.RefreshToken);
    }
}
