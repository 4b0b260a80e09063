/*
 * Hosts the main screen after sign-in. It holds the five section view models, tracks the visible
 * section and builds a greeting from the API's current session. Changing CurrentSection starts an
 * unawaited load of that section. InitializeAsync loads the starting Strategies section, because
 * no change event fires for it. LoggedOut is raised only after the API logout call finishes.
 */
using System.Threading;
using Seltefen.Core.Api;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Seltefen.App.ViewModels;

public sealed partial class ShellViewModel : ViewModelBase
{
    private readonly IApiClient _api;

    public StrategiesViewModel Strategies { get; }
    public ResumesViewModel Resumes { get; }
    public ImproveResumeViewModel ImproveResume { get; }
    public HistoryViewModel History { get; }
    public SubscriptionViewModel Subscription { get; }

    [ObservableProperty]
    private ShellSection _currentSection = ShellSection.Strategies;

    /// <summary>
    /// Computed on every read with no backing field, so bindings learn of a new value only when
    /// OnPropertyChanged is raised for it. A blank FullName falls back to Email, and a missing
    /// session gives the app title.
    /// </summary>
    public string GreetingText
    {
        get
        {
            var u = _api.CurrentSession;
            if (u is null) return "АнтиХантер";
            var name = !string.IsNullOrWhiteSpace(u.FullName) ? u.FullName : u.Email;
            return $"Привет, {name}";
        }
    }

    public ShellViewModel(
        IApiClient api,
        StrategiesViewModel strategies,
        ResumesViewModel resumes,
        ImproveResumeViewModel improveResume,
        HistoryViewModel history,
        SubscriptionViewModel subscription)
    {
        _api = api;
        Strategies = strategies;
        Resumes = resumes;
        ImproveResume = improveResume;
        History = history;
        Subscription = subscription;
    }

    public event EventHandler? LoggedOut;

    [RelayCommand] private void GoToStrategies() => CurrentSection = ShellSection.Strategies;
    [RelayCommand] private void GoToResumes() => CurrentSection = ShellSection.Resumes;
    [RelayCommand] private void GoToImproveResume() => CurrentSection = ShellSection.ImproveResume;
    [RelayCommand] private void GoToHistory() => CurrentSection = ShellSection.History;
    [RelayCommand] private void GoToSubscription() => CurrentSection = ShellSection.Subscription;

    [RelayCommand]
    private Task LogoutAsync(CancellationToken ct) => RunAsync(async () =>
    {
        // If this throws, LoggedOut is not raised, the shell stays open and shows the error.
        await _api.LogoutAsync(ct);
        LoggedOut?.Invoke(this, EventArgs.Empty);
    });

    public Task InitializeAsync(CancellationToken ct)
    {
        // Refreshes the greeting binding, then loads Strategies directly. CurrentSection already
        // starts at Strategies, so its change hook never runs for that first section.
        OnPropertyChanged(nameof(GreetingText));
        return Strategies.LoadAsync(ct);
    }

    /// <summary>
    /// The generated setter calls this hook only when the value actually changes, so choosing the
    /// section that is already open does not reload it. Loads get CancellationToken.None and are
    /// not awaited, so nothing here can cancel them or see their exceptions.
    /// </summary>
    partial void OnCurrentSectionChanged(ShellSection value)
    {
        // Reload each tab whenever it is opened.
        switch (value)
        {
            case ShellSection.Strategies:
                _ = Strategies.LoadAsync(CancellationToken.None);
                break;
            case ShellSection.Resumes:
                _ = Resumes.LoadAsync(CancellationToken.None);
                break;
            case ShellSection.ImproveResume:
                _ = ImproveResume.LoadAsync(CancellationToken.None);
                break;
            case ShellSection.History:
                _ = History.LoadAsync(CancellationToken.None);
                break;
            case ShellSection.Subscription:
                _ = Subscription.LoadAsync(CancellationToken.None);
                break;
        }
    }
}
