/*
 * Registers the app's services in the dependency container and returns the collection for
 * chaining. Most services are singletons, so the view models share one ApiClient and its session.
 */
using System.Net.Http;
using Seltefen.Api;
using Seltefen.App.ViewModels;
using Seltefen.Core.Api;
using Seltefen.Core.Auth;
using Seltefen.Core.Browser;
using Seltefen.Core.Hh;
using Seltefen.License;
using Microsoft.Extensions.DependencyInjection;

namespace Seltefen.App.Services;

/// <summary>
/// The one place where the program's parts are joined; the start and the tests build their
/// container from it.
/// </summary>
public static class ServiceRegistration
{
    public static IServiceCollection AddSeltefen(this IServiceCollection services, AppSettings settings)
    {
        services.AddLogging();
        services.AddSingleton(settings);

        services.AddSingleton<ITokenStorage, DpapiTokenStorage>();
        // The base URL gets exactly one trailing slash, so relative paths are appended to it:
        // base/v1 becomes base/v1/ and api/me resolves to base/v1/api/me.
        services.AddSingleton<IApiClient>(sp => new ApiClient(
            new HttpClient { BaseAddress = new Uri(settings.ApiBaseUrl.TrimEnd('/') + "/") },
            sp.GetRequiredService<ITokenStorage>(), settings.ClientVersion));
        services.AddSingleton<IOauthLoopbackFlow, OauthLoopbackFlow>();

        services.AddSingleton<PlaywrightBrowserFactory>();
        services.AddSingleton<HhSession>();
        // Forwards the interface to the concrete singleton, so both resolve to one HhSession
        // instance.
        services.AddSingleton<IHhSession>(sp => sp.GetRequiredService<HhSession>());
        services.AddSingleton<HhSearchPage>();
        services.AddSingleton<HhResponder>();

        services.AddSingleton<IDialogService, DialogService>();
        services.AddSingleton<LoginViewModel>();
        services.AddSingleton<ShellViewModel>();
        services.AddSingleton<StrategiesViewModel>();
        services.AddSingleton<ResumesViewModel>();
        services.AddSingleton<ImproveResumeViewModel>();
        services.AddSingleton<HistoryViewModel>();
        services.AddSingleton<SubscriptionViewModel>();
        // Transient, so each resolve gives a fresh form.
        services.AddTransient<CreateStrategyViewModel>();

        // Hosted services start when the host's StartAsync runs.
        services.AddHostedService<StrategyRunner>();
        services.AddHostedService<UpdateService>();
        return services;
    }
}
