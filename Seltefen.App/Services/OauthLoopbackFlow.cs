/*
 * Gets an OAuth authorization code for Google or Yandex. It opens the provider's authorize page in
 * the default browser and catches the redirect on a loopback HttpListener. AuthorizeAsync picks a
 * free port, builds the redirect URI from it and starts listening before it launches the browser.
 * It then answers the first request and returns the code with the exact redirect URI it was issued
 * for.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Seltefen.Core.Auth;

namespace Seltefen.App.Services;

/// <summary>
/// Signs in through the system browser: opens the provider's authorize page and waits on a
/// 127.0.0.1 listener for the redirect that carries the authorization code.
/// </summary>
public sealed class OauthLoopbackFlow : IOauthLoopbackFlow
{
    private readonly AppSettings _settings;

    public OauthLoopbackFlow(AppSettings settings)
    {
        _settings = settings;
    }

    public async Task<OauthAuthorizationCode> AuthorizeAsync(OauthProvider provider, CancellationToken ct = default)
    {
        // The trailing slash is required because HttpListener prefixes must end in one.
        var redirectUri = $"http://127.0.0.1:{FreePort()}/";
        using var listener = new HttpListener();
        listener.Prefixes.Add(redirectUri);
        listener.Start();

        Process.Start(new ProcessStartInfo(AuthorizeUrl(provider, redirectUri)) { UseShellExecute = true });

        // Only the first request is taken; cancelling ct ends the wait, and the using block then
        // closes the listener.
        var context = await listener.GetContextAsync().WaitAsync(ct);
        var code = context.Request.QueryString["code"];
        var page = Encoding.UTF8.GetBytes("<html><body>Можно вернуться в приложение.</body></html>");
        context.Response.ContentType = "text/html; charset=utf-8";
        await context.Response.OutputStream.WriteAsync(page, ct);
        // The page is sent before the code is checked, so the browser gets an answer even when the
        // provider returns an error.
        context.Response.Close();

        if (string.IsNullOrEmpty(code))
            throw new InvalidOperationException("Провайдер не вернул код: " + context.Request.QueryString["error"]);
        return new OauthAuthorizationCode(provider, code, redirectUri);
    }

    private string AuthorizeUrl(OauthProvider provider, string redirectUri) => provider switch
    {
        OauthProvider.Google => "https://accounts.google.com/o/oauth2/v2/auth?response_type=code&scope=openid%20email%20profile"
            + $"&client_id={Uri.EscapeDataString(_settings.GoogleClientId)}&redirect_uri={Uri.EscapeDataString(redirectUri)}",
        OauthProvider.Yandex => "https://oauth.yandex.ru/authorize?response_type=code"
            + $"&client_id={Uri.EscapeDataString(_settings.YandexClientId)}&redirect_uri={Uri.EscapeDataString(redirectUri)}",
        _ => throw new ArgumentOutOfRangeException(nameof(provider)),
    };

    private static int FreePort()
    {
        // Port 0 lets the OS choose a free loopback port; the probe is then released so the
        // listener can bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
