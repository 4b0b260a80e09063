/*
 * Signs the user in through an external OAuth provider. Each provider command calls LoginAsync,
 * which gets an authorization code from the loopback flow, exchanges it with the API for a session
 * and raises LoggedIn. IsBusy blocks both commands while an attempt runs. Failures and
 * cancellation become an ErrorMessage and are not rethrown.
 */
using System.Threading;
using Seltefen.Api;
using Seltefen.Core.Api;
using Seltefen.Core.Auth;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;

namespace Seltefen.App.ViewModels;

public sealed partial class LoginViewModel : ObservableObject
{
    private readonly IApiClient _api;
    private readonly IOauthLoopbackFlow _oauth;
    private readonly ILogger<LoginViewModel> _log;

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private string? _statusMessage;

    public LoginViewModel(IApiClient api, IOauthLoopbackFlow oauth, ILogger<LoginViewModel> log)
    {
        _api = api;
        _oauth = oauth;
        _log = log;
    }

    public event EventHandler<AuthSession>? LoggedIn;

    [RelayCommand(CanExecute = nameof(CanLogin))]
    private Task LoginGoogleAsync(CancellationToken ct) => LoginAsync(OauthProvider.Google, ct);

    [RelayCommand(CanExecute = nameof(CanLogin))]
    private Task LoginYandexAsync(CancellationToken ct) => LoginAsync(OauthProvider.Yandex, ct);

    /// <summary>
    /// IsBusy has no generated link to the commands, so LoginAsync calls NotifyCanExecuteChanged by
    /// hand each time it flips the flag.
    /// </summary>
    private bool CanLogin() => !IsBusy;

    private async Task LoginAsync(OauthProvider provider, CancellationToken ct)
    {
        IsBusy = true;
        ErrorMessage = null;
        StatusMessage = "Открываем браузер для входа…";
        LoginGoogleCommand.NotifyCanExecuteChanged();
        LoginYandexCommand.NotifyCanExecuteChanged();

        try
        {
            var oauthCode = await _oauth.AuthorizeAsync(provider, ct);
            StatusMessage = "Получаем токены…";
            // The exchange uses the provider and redirect URI carried by the returned code, not
            // the provider argument.
            var session = await _api.OauthLoginAsync(oauthCode.Provider, oauthCode.Code, oauthCode.RedirectUri, ct);
            StatusMessage = null;
            // Raised only after the token exchange succeeds, because any exception above jumps
            // past it.
            LoggedIn?.Invoke(this, session);
        }
        catch (OperationCanceledException)
        {
            // This handler comes before the general Exception handler, so a cancel shows a plain
            // message and is not logged as an error.
            ErrorMessage = "Вход отменён.";
        }
        catch (ApiException ex)
        {
            _log.LogWarning(ex, "OAuth login failed: {Code}", ex.ErrorCode);
            ErrorMessage = ex.ErrorCode switch
            {
                "oauth_not_configured" => "OAuth не настроен на сервере. Свяжитесь с поддержкой.",
                "oauth_exchange_failed" => "Не удалось обменять код у провайдера. Попробуйте ещё раз.",
                "user_blocked" => "Аккаунт заблокирован. Свяжитесь с поддержкой.",
                _ => "Ошибка сервера: " + ex.Message,
            };
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "OAuth login unexpected failure");
            ErrorMessage = "Не удалось войти: " + ex.Message;
        }
        finally
        {
            // Runs after success, failure and cancel alike, so the commands are always re-enabled
            // once an attempt ends.
            IsBusy = false;
            StatusMessage = null;
            LoginGoogleCommand.NotifyCanExecuteChanged();
            LoginYandexCommand.NotifyCanExecuteChanged();
        }
    }
}
