/*
 * Keeps the strategy list and the current selection in step with the API. Loading replaces the
 * whole list, start and stop swap the returned strategy into place, and delete removes it after
 * the user confirms. Each API call runs through RunAsync from the base class, which sets IsBusy
 * and turns failures into ErrorMessage. CanToggle gates start, stop and delete on a selection and
 * on IsBusy.
 */
using System.Collections.ObjectModel;
using Seltefen.App.Services;
using Seltefen.Core.Api;
using Seltefen.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Seltefen.App.ViewModels;

public sealed partial class StrategiesViewModel : ViewModelBase
{
    private readonly IApiClient _api;
    private readonly IDialogService _dialogs;

    public StrategiesViewModel(IApiClient api, IDialogService dialogs)
    {
        _api = api;
        _dialogs = dialogs;
    }

    public ObservableCollection<StrategyModel> Items { get; } = [];

    /// <summary>
    /// Changing Selected re-queries CanExecute on the three commands and refreshes the
    /// paused-reason text.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(StartSelectedCommand), nameof(StopSelectedCommand), nameof(DeleteSelectedCommand))]
    [NotifyPropertyChangedFor(nameof(SelectedPausedReasonText))]
    private StrategyModel? selected;

    /// <summary>
    /// Items does not raise this property, so each method that changes the item count raises
    /// HasItems itself.
    /// </summary>
    public bool HasItems => Items.Count > 0;

    /// <summary>
    /// Null when nothing is selected or the selection is not paused, so the view can hide the
    /// reason.
    /// </summary>
    public string? SelectedPausedReasonText =>
        Selected is { PausedReason: not StrategyPausedReason.None } s
            ? s.PausedReason.ToRu()
            : null;

    [RelayCommand]
    public Task LoadAsync(System.Threading.CancellationToken ct) => RunAsync(async () =>
    {
        var list = await _api.ListStrategiesAsync(ct);
        Items.Clear();
        foreach (var s in list) Items.Add(s);
        OnPropertyChanged(nameof(HasItems));
    });

    [RelayCommand]
    public async Task CreateAsync()
    {
        var created = await _dialogs.ShowCreateStrategyAsync();
        // The list reloads only when the dialog reports success; a dialog closed without
        // completing returns false and leaves the list as it is.
        if (created) await LoadAsync(default);
    }

    [RelayCommand(CanExecute = nameof(CanToggle))]
    public Task StartSelectedAsync(System.Threading.CancellationToken ct) => RunAsync(async () =>
    {
        if (Selected is null) return;
        var updated = await _api.StartStrategyAsync(Selected.Id, ct);
        ReplaceItem(updated);
    });

    [RelayCommand(CanExecute = nameof(CanToggle))]
    public Task StopSelectedAsync(System.Threading.CancellationToken ct) => RunAsync(async () =>
    {
        if (Selected is null) return;
        var updated = await _api.StopStrategyAsync(Selected.Id, ct);
        ReplaceItem(updated);
    });

    [RelayCommand(CanExecute = nameof(CanToggle))]
    public Task DeleteSelectedAsync(System.Threading.CancellationToken ct) => RunAsync(async () =>
    {
        if (Selected is null) return;
        // If the user declines, the method returns before any API call and leaves the list and the
        // selection untouched.
        if (!_dialogs.Confirm("Удалить стратегию", $"Удалить стратегию «{Selected.Name}»? Это действие нельзя отменить."))
        {
            return;
        }
        await _api.DeleteStrategyAsync(Selected.Id, ct);
        // The item is removed only after DeleteStrategyAsync returns; if the call throws, RunAsync
        // records the error and the list keeps the item.
        Items.Remove(Selected);
        Selected = null;
        OnPropertyChanged(nameof(HasItems));
    });

    private bool CanToggle() => Selected is not null && !IsBusy;

    private void ReplaceItem(StrategyModel updated)
    {
        // Matching is by Id rather than by reference because the API returns a new object. A
        // strategy no longer in the list is not added back, but it still becomes the selection.
        var index = Items.ToList().FindIndex(s => s.Id == updated.Id);
        if (index >= 0) Items[index] = updated;
        Selected = updated;
    }
}
