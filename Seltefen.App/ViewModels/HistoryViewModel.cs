/*
 * Loads search history from the API page by page into an observable list. LoadAsync resets the
 * offset and replaces the list with the first page. LoadMoreAsync appends the next page at the
 * current offset. Both set HasMore by comparing the loaded count with the server total, and both
 * move the offset to the loaded count, so LoadMoreAsync continues from wherever the last load
 * stopped.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seltefen.Core.Api;
using Seltefen.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Seltefen.App.ViewModels;

/// <summary>«История поисков» — постраничная загрузка записей.</summary>
public sealed partial class HistoryViewModel : ViewModelBase
{
    private readonly IApiClient _api;

    public HistoryViewModel(IApiClient api)
    {
        _api = api;
        Items = new ObservableCollection<HistoryItem>();
    }

    public ObservableCollection<HistoryItem> Items { get; }

    // Записей нет даже после загрузки — показываем empty-state, а не пустую сетку.
    public bool HasItems => Items.Count > 0;

    [ObservableProperty]
    private int _total;

    [ObservableProperty]
    private bool _hasMore;

    private const int PageSize = 50;
    private int _offset;

    [RelayCommand]
    public Task LoadAsync(CancellationToken ct) => RunAsync(async () =>
    {
        _offset = 0;
        var page = await _api.GetHistoryAsync(PageSize, _offset, ct: ct);
        Items.Clear();
        foreach (var item in page.Items) Items.Add(item);
        Total = page.Total;
        // For example, with a server total of 120, the first load keeps 50 items and sets the
        // offset to 50; two further pages bring 120 items and HasMore turns false.
        HasMore = Items.Count < page.Total;
        _offset = Items.Count;
        // HasItems is computed from Items, so its change has to be raised by hand after the list
        // is rebuilt.
        OnPropertyChanged(nameof(HasItems));
    });

    [RelayCommand(CanExecute = nameof(CanLoadMore))]
    public Task LoadMoreAsync(CancellationToken ct) => RunAsync(async () =>
    {
        var page = await _api.GetHistoryAsync(PageSize, _offset, ct: ct);
        foreach (var item in page.Items) Items.Add(item);
        Total = page.Total;
        HasMore = Items.Count < page.Total;
        _offset = Items.Count;
        OnPropertyChanged(nameof(HasItems));
    });

    private bool CanLoadMore() => HasMore && !IsBusy;

    /// <summary>
    /// Re-evaluates the load-more command whenever HasMore flips, so the button enables or disables
    /// with it.
    /// </summary>
    partial void OnHasMoreChanged(bool value) => LoadMoreCommand.NotifyCanExecuteChanged();
}
