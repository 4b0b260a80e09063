/*
 * Base for the view models. It provides observable IsBusy and ErrorMessage, RunAsync, which wraps
 * an async action so that busy state and error text are set the same way each time, and
 * LocalizeError, which maps exceptions to Russian messages for the user.
 */
using Seltefen.Api;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Seltefen.App.ViewModels;

public abstract partial class ViewModelBase : ObservableObject
{
    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string? _errorMessage;

    protected async Task RunAsync(Func<Task> action, Action<Exception>? onError = null)
    {
        IsBusy = true;
        // The previous error is cleared at the start, so a successful run leaves no stale message.
        ErrorMessage = null;
        try
        {
            await action();
        }
        catch (Exception ex)
        {
            // Every exception, cancellation included, is caught here, so callers awaiting RunAsync
            // never see it; an onError callback replaces the default message.
            if (onError is not null)
            {
                onError(ex);
            }
            else
            {
                ErrorMessage = LocalizeError(ex);
            }
        }
        finally
        {
            // finally resets IsBusy even after a failure.
            IsBusy = false;
        }
    }

    /// <summary>
    /// Cases are tried from the top: known ErrorCodes first, then any other ApiException with its
    /// own message, then cancellation, then network failure, and finally any other exception with
    /// its message.
    /// </summary>
    protected static string LocalizeError(Exception ex) => ex switch
    {
        ApiException { ErrorCode: "subscription_expired" } => "Подписка истекла. Продлите её на вкладке «Подписка».",
        ApiException { ErrorCode: "subscription_not_found" } => "Активной подписки нет.",
        ApiException { ErrorCode: "feature_unavailable" } api => "Не доступно на текущем тарифе: " + api.Message,
        ApiException { ErrorCode: "limit_exceeded" } api => "Превышен лимит: " + api.Message,
        ApiException { ErrorCode: "not_found" } => "Ресурс не найден.",
        ApiException { ErrorCode: "already_applied" } => "Отклик на эту вакансию уже отправлен.",
        ApiException { ErrorCode: "user_blocked" } => "Аккаунт заблокирован. Свяжитесь с поддержкой.",
        ApiException { ErrorCode: "oauth_not_configured" } => "OAuth не настроен на сервере.",
        ApiException { ErrorCode: "billing_not_configured" } => "Биллинг ещё не подключён. Скоро будет!",
        ApiException api => "Ошибка: " + api.Message,
        OperationCanceledException => "Операция отменена.",
        System.Net.Http.HttpRequestException => "Не удалось связаться с сервером. Проверьте интернет.",
        _ => "Ошибка: " + ex.Message,
    };
}
