// Stand-in host: runs the backend stand-in (with the sign-in pages) and the hh.ru stand-in in one
// process, on loopback, for the README's command and for the tests.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;

namespace Seltefen.Stubs;

public sealed class StubServer : IAsyncDisposable
{
    private readonly WebApplication _backend;
    private readonly WebApplication _hh;

    public BackendState Backend { get; }
    public HhState Hh { get; }
    public string BackendUrl { get; }
    public string HhUrl { get; }

    private StubServer(WebApplication backend, WebApplication hh, BackendState backendState, HhState hhState)
    {
        _backend = backend;
        _hh = hh;
        Backend = backendState;
        Hh = hhState;
        BackendUrl = backend.Urls.First();
        HhUrl = hh.Urls.First();
    }

    /// <summary>Port 0 in a URL takes a free port; the bound URLs are then in BackendUrl and HhUrl.</summary>
    public static async Task<StubServer> StartAsync(string backendUrl = "http://127.0.0.1:0", string hhUrl = "https://127.0.0.1:0")
    {
        var backendState = new BackendState();
        var backend = Create(backendUrl);
        BackendApi.Map(backend, backendState);
        SignInPages.Map(backend, backendState);
        await backend.StartAsync();

        var hhState = new HhState();
        var hh = Create(hhUrl, HhSite.Certificate());
        HhSite.Map(hh, hhState);
        await hh.StartAsync();
        return new StubServer(backend, hh, backendState, hhState);
    }

    private static WebApplication Create(string url, System.Security.Cryptography.X509Certificates.X509Certificate2? certificate = null)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        var uri = new Uri(url);
        builder.WebHost.ConfigureKestrel(k => k.Listen(System.Net.IPAddress.Loopback, uri.Port, l =>
        {
            if (certificate is not null) l.UseHttps(certificate);
        }));
        return builder.Build();
    }

    public Task WaitForShutdownAsync() => _backend.WaitForShutdownAsync();

    public async ValueTask DisposeAsync()
    {
        await _backend.StopAsync();
        await _hh.StopAsync();
        await _backend.DisposeAsync();
        await _hh.DisposeAsync();
    }
}
