/*
 * Drives a form that builds a strategy configuration, keeps a live price quote for it, and on
 * confirmation creates the strategy, orders a period and starts checkout. LoadAsync fills the
 * active resumes and requests the first quote. Changes to intensity, daily limit, letter mode,
 * relevance mode or AI resume selection re-run RecalcQuoteAsync through the generated change
 * hooks. Each quote refills AvailablePeriods and selects the first period, which feeds the shown
 * price and the CanCreate check. Completed reports true once checkout has started and false on
 * Cancel.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using Seltefen.Api;
using Seltefen.Core.Api;
using Seltefen.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Seltefen.App.ViewModels;

public sealed partial class CreateStrategyViewModel : ViewModelBase
{
    private readonly IApiClient _api;
    /// <summary>
    /// Token source of the pending quote; each new recalculation cancels the one before, so only
    /// the latest request writes results.
    /// </summary>
    private CancellationTokenSource? _quoteCts;

    /// <summary>
    /// Limits offered in the form; DailyLimits exposes this same array.
    /// </summary>
    public static readonly int[] AllowedDailyLimits = { 50, 100, 150, 250 };

    [ObservableProperty] private string _name = "";
    [ObservableProperty] private StartMode _selectedStartMode = StartMode.ApplyAllNow;
    [ObservableProperty] private IntensityMode _selectedIntensity = IntensityMode.Calm;
    [ObservableProperty] private int _dailyLimit = 50;
    [ObservableProperty] private LetterMode _selectedLetterMode = LetterMode.Llm;
    [ObservableProperty] private string? _staticLetter;
    [ObservableProperty] private RelevanceMode _selectedRelevanceMode = RelevanceMode.Title;
    [ObservableProperty] private bool _aiResumeSelect;
    [ObservableProperty] private ResumeModel? _selectedFallbackResume;
    [ObservableProperty] private string? _searchUrl;

    [ObservableProperty] private PeriodPriceVm? _selectedPeriod;
    [ObservableProperty] private string _priceBreakdownText = "";
    [ObservableProperty] private string _selectedPriceText = "—";
    [ObservableProperty] private bool _isQuoting;
    [ObservableProperty] private string? _quoteErrorMessage;

    public CreateStrategyViewModel(IApiClient api)
    {
        _api = api;
    }

    public ObservableCollection<ResumeModel> AvailableResumes { get; } = new();
    public IReadOnlyList<StartMode> StartModes { get; } = Enum.GetValues<StartMode>();
    public IReadOnlyList<IntensityMode> Intensities { get; } = Enum.GetValues<IntensityMode>();
    public IReadOnlyList<LetterMode> LetterModes { get; } = Enum.GetValues<LetterMode>();
    public IReadOnlyList<RelevanceMode> RelevanceModes { get; } = Enum.GetValues<RelevanceMode>();
    public IReadOnlyList<int> DailyLimits { get; } = AllowedDailyLimits;
    public ObservableCollection<PeriodPriceVm> AvailablePeriods { get; } = new();

    public event EventHandler<bool>? Completed;

    public Task LoadAsync(CancellationToken ct) => RunAsync(async () =>
    {
        AvailableResumes.Clear();
        var resumes = await _api.ListResumesAsync(ct);
        // Only active resumes are offered. A fallback resume already chosen is kept; otherwise the
        // first active one is picked, and with none the create command stays disabled.
        foreach (var r in resumes.Where(r => r.IsActive)) AvailableResumes.Add(r);
        if (SelectedFallbackResume is null && AvailableResumes.Count > 0)
            SelectedFallbackResume = AvailableResumes[0];
        await RecalcQuoteAsync(ct);
    });

    public bool HasActiveResumes => AvailableResumes.Count > 0;

    private async Task RecalcQuoteAsync(CancellationToken ct)
    {
        // Cancelling the previous source stops an older quote that is still waiting or still in
        // its request.
        _quoteCts?.Cancel();
        _quoteCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        var localCt = _quoteCts.Token;

        // 250 ms debounce: three changes within that window cancel the first two calls here, so
        // only the last one sends a request.
        try { await Task.Delay(250, localCt); }
        catch (OperationCanceledException) { return; }

        try
        {
            IsQuoting = true;
            QuoteErrorMessage = null;
            // Built from the values current when the delay ends, so the quote matches the latest
            // settings.
            var cfg = new StrategyPricingConfig(DailyLimit, SelectedIntensity, SelectedRelevanceMode, AiResumeSelect, SelectedLetterMode);
            var quote = await _api.QuoteStrategyAsync(cfg, localCt);
            AvailablePeriods.Clear();
            foreach (var p in quote.PeriodPrices)
                AvailablePeriods.Add(new PeriodPriceVm(p.Days, p.TotalKopecks, p.DiscountPercent));
            // Null when the quote has no periods, which keeps CreateAndPay disabled.
            SelectedPeriod = AvailablePeriods.FirstOrDefault();
            // A positive amount is shown as a plus with the kopecks formatted as rubles; zero or
            // less shows the label as included.
            PriceBreakdownText = string.Join(Environment.NewLine,
                quote.Breakdown.Select(b => b.Kopecks > 0
                    ? $"{b.Label}: +{MoneyFormatter.FormatRub(b.Kopecks)}"
                    : $"{b.Label}: включено"));
        }
        catch (OperationCanceledException) { }
        catch (ApiException ex)
        {
            // The message alone blocks CanCreate; the periods are cleared so no stale prices stay
            // on offer.
            QuoteErrorMessage = $"Не удалось рассчитать цену: {ex.Message}";
            AvailablePeriods.Clear();
        }
        catch (Exception ex)
        {
            // Other failures keep the previous periods, but the message still blocks creation.
            QuoteErrorMessage = $"Сетевая ошибка: {ex.Message}";
        }
        finally
        {
            // Also runs when a cancellation ends the request, so the price text and command state
            // are refreshed in every case.
            IsQuoting = false;
            UpdateSelectedPriceText();
            CreateAndPayCommand.NotifyCanExecuteChanged();
        }
    }

    private void UpdateSelectedPriceText() =>
        SelectedPriceText = SelectedPeriod is null ? "—" : MoneyFormatter.FormatRub(SelectedPeriod.TotalKopecks);

    [RelayCommand(CanExecute = nameof(CanCreate))]
    private Task CreateAndPayAsync(CancellationToken ct) => RunAsync(async () =>
    {
        // Holds at most one source: the trimmed search URL with the fallback resume id; a blank
        // URL sends an empty list.
        var sources = new List<(string Url, long? ResumeId)>();
        if (!string.IsNullOrWhiteSpace(SearchUrl))
            sources.Add((SearchUrl.Trim(), SelectedFallbackResume?.Id));

        // The static letter text is sent only in Static mode and is null otherwise.
        var strategy = await _api.CreateStrategyAsync(
            Name.Trim(), SelectedStartMode, SelectedIntensity, DailyLimit,
            SelectedLetterMode,
            SelectedLetterMode == LetterMode.Static ? StaticLetter : null,
            SelectedRelevanceMode, AiResumeSelect,
            SelectedFallbackResume?.Id, sources, ct);

        // The strategy already exists by this point, so a missing period throws after creation;
        // CanCreate normally rules this out.
        var period = SelectedPeriod ?? throw new InvalidOperationException("Period must be selected");
        var order = await _api.CreateStrategyOrderAsync(strategy.Id, period.Days, null, ct);
        var checkout = await _api.CheckoutOrderAsync(OrderKind.Strategy, order.Id, ct);
        // As for an AI pack: a stub checkout completes at once, otherwise payment continues in the
        // browser at the returned URL.
        if (!checkout.IsStub && !string.IsNullOrEmpty(checkout.CheckoutUrl))
            Process.Start(new ProcessStartInfo(checkout.CheckoutUrl) { UseShellExecute = true });
        // True tells the host the flow finished and payment has been started.
        Completed?.Invoke(this, true);
    });

    [RelayCommand]
    private void Cancel() => Completed?.Invoke(this, false);

    /// <summary>
    /// Creation needs a non-blank name, a positive limit, a fallback resume, a selected period, no
    /// quote error and no running operation.
    /// </summary>
    private bool CanCreate() => !IsBusy
        && !string.IsNullOrWhiteSpace(Name)
        && DailyLimit > 0
        && SelectedFallbackResume is not null
        && SelectedPeriod is not null
        && QuoteErrorMessage is null;

    partial void OnNameChanged(string value) => CreateAndPayCommand.NotifyCanExecuteChanged();
    /// <summary>
    /// Fire-and-forget with no outer token; superseded calls are cancelled by the debounce in
    /// RecalcQuoteAsync.
    /// </summary>
    partial void OnSelectedIntensityChanged(IntensityMode value) => _ = RecalcQuoteAsync(CancellationToken.None);
    /// <summary>
    /// The limit affects both the price and CanCreate, so it refreshes both.
    /// </summary>
    partial void OnDailyLimitChanged(int value) { CreateAndPayCommand.NotifyCanExecuteChanged(); _ = RecalcQuoteAsync(CancellationToken.None); }
    partial void OnSelectedLetterModeChanged(LetterMode value) => _ = RecalcQuoteAsync(CancellationToken.None);
    partial void OnSelectedRelevanceModeChanged(RelevanceMode value) => _ = RecalcQuoteAsync(CancellationToken.None);
    partial void OnAiResumeSelectChanged(bool value) => _ = RecalcQuoteAsync(CancellationToken.None);
    partial void OnSelectedFallbackResumeChanged(ResumeModel? value) => CreateAndPayCommand.NotifyCanExecuteChanged();
    /// <summary>
    /// A new period changes the shown price and may enable or disable the create command.
    /// </summary>
    partial void OnSelectedPeriodChanged(PeriodPriceVm? value)
    {
        UpdateSelectedPriceText();
        CreateAndPayCommand.NotifyCanExecuteChanged();
    }
}
