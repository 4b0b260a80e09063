using System.Collections.ObjectModel;
using System.Threading;
using Seltefen.Core.Api;
using Seltefen.Core.Hh;
using Seltefen.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;

namespace Seltefen.App.ViewModels;

public sealed partial class ResumesViewModel : ViewModelBase
{
    /// <summary>
    /// Lists the user's résumés and keeps them in step with hh.ru. The first load in a session also
    /// starts a background sync.
    /// </summary>
    private readonly IApiClient _api;
    private readonly IHhSession _hh;
    private readonly ILogger<ResumesViewModel> _log;
    /// <summary>
    /// Set before the background sync starts, so a second LoadAsync never starts another one even
    /// if the first fails.
    /// </summary>
    private bool _autoSyncedOnce;

    public ObservableCollection<ResumeModel> Items { get; }

    public bool HasItems => Items.Count > 0;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ToggleHiddenCommand))]
    private ResumeModel? _selected;

    [ObservableProperty] private string? _statusMessage;

    public ResumesViewModel(IApiClient api, IHhSession hh, ILogger<ResumesViewModel> log)
    {
        _api = api;
        _hh = hh;
        _log = log;
        Items = new ObservableCollection<ResumeModel>();
    }

    [RelayCommand]
    public Task LoadAsync(CancellationToken ct) => RunAsync(async () =>
    {
        await ReloadFromServerAsync(ct);
        // First visit per session: auto-pull from hh.ru so the strategy screen
        // gets chips without manual intervention. Runs fire-and-forget — if
        // hh.ru is unreachable the user still sees the cached server list and
        // can hit Sync manually.
        if (!_autoSyncedOnce)
        {
            _autoSyncedOnce = true;
            // Not awaited, so LoadAsync finishes and IsBusy clears while the sync still runs. Its
            // failures are caught inside SyncFromHhSafeAsync.
            _ = SyncFromHhSafeAsync();
        }
    });

    [RelayCommand]
    public Task SyncAsync(CancellationToken ct) => RunAsync(async () =>
    {
        await SyncCoreAsync(ct);
    });

    [RelayCommand(CanExecute = nameof(CanToggleHidden))]
    public Task ToggleHiddenAsync(CancellationToken ct) => RunAsync(async () =>
    {
        if (Selected is null) return;
        var updated = await _api.SetResumeHiddenAsync(Selected.Id, !Selected.IsHidden, ct);
        ReplaceItem(updated);
    });

    /// <summary>
    /// Selected changes re-query this through NotifyCanExecuteChangedFor. IsBusy changes are not
    /// shown to do so.
    /// </summary>
    private bool CanToggleHidden() => Selected is not null && !IsBusy;

    private async Task ReloadFromServerAsync(CancellationToken ct)
    {
        // /resumes/sync already returns the authoritative list, so a sync is
        // also a complete reload — but the standalone /resumes endpoint is
        // responsible for cold-loads (e.g. after restart without hh.ru hit).
        var resumes = await _api.ListResumesAsync(ct);
        Items.Clear();
        foreach (var r in resumes) Items.Add(r);
        OnPropertyChanged(nameof(HasItems));
    }

    private async Task SyncCoreAsync(CancellationToken ct)
    {
        StatusMessage = "Открываем hh.ru…";
        await _hh.EnsureSignedInAsync(ct);

        StatusMessage = "Синхронизируем список резюме…";
        var summaries = await _hh.ListMyResumesAsync(ct);
        var resumes = await _api.SyncResumesAsync(
            summaries.Select(s => (s.HhResumeId, s.HhUrl, s.Title)).ToList(), ct);
        Items.Clear();
        foreach (var r in resumes) Items.Add(r);
        OnPropertyChanged(nameof(HasItems));
        StatusMessage = null;
    }

    private async Task SyncFromHhSafeAsync()
    {
        try
        {
            // Uses CancellationToken.None because no command owns this run. Closing the tab does
            // not stop it.
            await SyncCoreAsync(CancellationToken.None);
        }
        catch (Exception ex)
        {
            _log.LogWarning(ex, "Auto-sync resumes from hh.ru failed");
            // Non-fatal: cached list stays. Surface a soft hint instead of an
            // ErrorMessage popup so a transient hh.ru blip doesn't feel broken.
            StatusMessage = "Не удалось синхронизировать с hh.ru. Нажмите «Обновить».";
        }
    }

    private void ReplaceItem(ResumeModel updated)
    {
        // Copies the list to use FindIndex. If the id is no longer listed, only Selected is
        // updated.
        var idx = Items.ToList().FindIndex(r => r.Id == updated.Id);
        if (idx >= 0) Items[idx] = updated;
        Selected = updated;
    }
}
