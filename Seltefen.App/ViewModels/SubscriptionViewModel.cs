/*
 * Loads the user's current subscription and payment history from the API and exposes values ready
 * for display. An expired or missing subscription is shown as no subscription instead of as an
 * error, and a billing_not_configured error leaves the payment list empty.
 */
using System.Collections.ObjectModel;
using Seltefen.Api;
using Seltefen.Core.Api;
using Seltefen.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Seltefen.App.ViewModels;

public sealed partial class SubscriptionViewModel : ViewModelBase
{
    private readonly IApiClient _api;

    public SubscriptionViewModel(IApiClient api)
    {
        _api = api;
    }

    [ObservableProperty]
    private SubscriptionInfo? subscription;

    public ObservableCollection<PaymentItem> Payments { get; } = [];

    public bool HasSubscription => Subscription is not null;

    /// <summary>
    /// True only when there is no subscription, no call is running and no error message is set.
    /// </summary>
    public bool HasNoSubscription => Subscription is null && !IsBusy && ErrorMessage is null;

    public string PlanRu => Subscription?.Plan.ToRu() ?? "—";

    /// <summary>
    /// Whole days left, truncated toward zero and clamped at zero: an expiry 2.7 days ahead shows
    /// "2 дн.", and a past expiry shows "0 дн.".
    /// </summary>
    public string ExpiresInDays =>
        Subscription is null
            ? "—"
            : $"{Math.Max(0, (int)(Subscription.ExpiresAt - DateTimeOffset.UtcNow).TotalDays)} дн.";

    [RelayCommand]
    public Task LoadAsync(System.Threading.CancellationToken ct) => RunAsync(async () =>
    {
        try
        {
            var check = await _api.CheckLicenseAsync(null, null, ct);
            Subscription = check.Subscription;
        }
        catch (ApiException ex) when (ex.ErrorCode is "subscription_expired" or "subscription_not_found")
        {
            Subscription = null;
        }

        // Payments are cleared before the request, so a billing error leaves the list empty rather
        // than stale.
        Payments.Clear();
        try
        {
            var list = await _api.ListPaymentsAsync(ct);
            foreach (var p in list)
            {
                Payments.Add(p);
            }
        }
        catch (ApiException ex) when (ex.ErrorCode == "billing_not_configured")
        {
            // Биллинг ещё не подключён — ошибку не показываем
        }

        // These derived properties carry no notification attributes, so they are raised by hand
        // once both requests have finished.
        OnPropertyChanged(nameof(HasSubscription));
        OnPropertyChanged(nameof(HasNoSubscription));
        OnPropertyChanged(nameof(PlanRu));
        OnPropertyChanged(nameof(ExpiresInDays));
    });
}
