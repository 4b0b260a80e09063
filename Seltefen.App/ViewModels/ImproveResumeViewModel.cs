/*
 * Drives the AI resume-improvement screen. It loads the active resumes, the AI generation balance
 * and the purchasable packs, then sends the selected resume with optional instructions to the API
 * and shows the original and improved Markdown. The balance, the selection and the in-progress
 * flag together gate the improve command, and a change to any of them re-evaluates it. When the
 * server reports that the feature is unavailable, the purchase offer opens: it lists the packs,
 * buys the last one on confirmation, then rereads the balance.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Seltefen.Api;
using Seltefen.Core.Api;
using Seltefen.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;

namespace Seltefen.App.ViewModels;

/// <summary>«ИИ-улучшение резюме» — исходный и улучшенный текст, баланс генераций.</summary>
public sealed partial class ImproveResumeViewModel : ViewModelBase
{
    private readonly IApiClient _api;
    private readonly ILogger<ImproveResumeViewModel> _log;

    public ImproveResumeViewModel(IApiClient api, ILogger<ImproveResumeViewModel> log)
    {
        _api = api;
        _log = log;
        Resumes = new ObservableCollection<ResumeModel>();
        AvailablePacks = new ObservableCollection<AiPackOption>();
    }

    public ObservableCollection<ResumeModel> Resumes { get; }

    public ObservableCollection<AiPackOption> AvailablePacks { get; }

    public Task LoadAsync(CancellationToken ct) => RunAsync(async () =>
    {
        var resumes = await _api.ListResumesAsync(ct);
        Resumes.Clear();
        // Only active resumes are listed; an existing selection is kept, and the first resume is
        // picked only when nothing is selected yet.
        foreach (var r in resumes.Where(r => r.IsActive)) Resumes.Add(r);
        if (SelectedResume is null && Resumes.Count > 0) SelectedResume = Resumes[0];
        // The balance is read before the pack list, so it is already set even if the pack request
        // then throws.
        await RefreshCreditsAsync(ct);

        var packs = await _api.ListAiPackOptionsAsync(ct);
        AvailablePacks.Clear();
        foreach (var p in packs) AvailablePacks.Add(p);
    });

    private async Task RefreshCreditsAsync(CancellationToken ct)
    {
        // A failed balance read is only logged; the previous balance and text stay, so a zero
        // balance keeps the improve command disabled.
        try
        {
            CreditsBalance = await _api.GetAiCreditsBalanceAsync(ct);
            BalanceText = $"Баланс генераций: {CreditsBalance}";
            ImproveCommand.NotifyCanExecuteChanged();
        }
        catch (Exception ex)
        {
            _log.LogWarning(ex, "Failed to fetch AI credits balance");
        }
    }

    [ObservableProperty]
    private ResumeModel? _selectedResume;

    [ObservableProperty]
    private string _extraInstructions = "";

    [ObservableProperty]
    private string _originalMd = "";

    [ObservableProperty]
    private string _improvedMd = "";

    [ObservableProperty]
    private int _creditsBalance;

    [ObservableProperty]
    private string _balanceText = "Баланс генераций: —";

    [ObservableProperty]
    private bool _isImproving;

    [RelayCommand(CanExecute = nameof(CanImprove))]
    private Task ImproveAsync(CancellationToken ct) => RunAsync(async () =>
    {
        var resume = SelectedResume ?? throw new InvalidOperationException("Resume must be selected");
        IsImproving = true;
        try
        {
            // Blank or whitespace-only instructions are sent as null rather than as an empty or
            // space-filled string.
            var instructions = string.IsNullOrWhiteSpace(ExtraInstructions) ? null : ExtraInstructions;
            var result = await _api.AiImproveResumeAsync(resume.Id, instructions, ct);
            OriginalMd = result.OriginalMd;
            ImprovedMd = result.ImprovedMd;
            // The response carries the remaining balance, so no extra balance request is made;
            // reaching zero disables the command through OnCreditsBalanceChanged.
            CreditsBalance = result.CreditsRemaining;
            BalanceText = $"Баланс генераций: {CreditsBalance}";
        }
        catch (ApiException ex) when (ex.ErrorCode == "feature_not_available")
        {
            // Нет генераций на балансе — предлагаем купить пакет прямо здесь.
            ErrorMessage = "Закончились ИИ-генерации. Купите пакет, чтобы продолжить.";
            await OfferPackPurchaseAsync(ct);
        }
        catch (ApiException ex)
        {
            ErrorMessage = $"Не удалось улучшить резюме: {ex.Message}";
        }
        finally
        {
            // Clears the flag after success, after handled API errors and after anything else
            // thrown, so the command can be enabled again.
            IsImproving = false;
        }
    });

    private async Task OfferPackPurchaseAsync(CancellationToken ct)
    {
        // With no packs loaded, because LoadAsync has not run or returned none, nothing is shown.
        if (AvailablePacks.Count == 0) return;
        // Packs are numbered from 1 in list order, with each price converted from kopecks by
        // MoneyFormatter.
        var list = string.Join("\n", AvailablePacks.Select((p, idx) => $"{idx + 1}. {p.Generations} генераций — {MoneyFormatter.FormatRub(p.Kopecks)}"));
        // Минимальный UI: берём самый выгодный (последний).
        var result = MessageBox.Show(
            $"Доступные пакеты ИИ-улучшения резюме:\n\n{list}\n\nКупить самый выгодный (последний)?",
            "Купить пакет генераций", MessageBoxButton.YesNo, MessageBoxImage.Question);
        if (result != MessageBoxResult.Yes) return;

        // The index from the end picks whichever pack the server listed last, which is also the
        // one the dialog offers.
        var bestPack = AvailablePacks[^1];
        try
        {
            var order = await _api.CreateAiPackOrderAsync(bestPack.Generations, ct);
            var co = await _api.CheckoutOrderAsync(OrderKind.AiPack, order.Id, ct);
            // A stub checkout is treated as already paid; otherwise a non-empty checkout URL is
            // opened through the shell, and an empty URL opens nothing.
            if (co.IsStub)
            {
                MessageBox.Show($"Пакет «{bestPack.Generations} генераций» оплачен. Можно улучшать резюме.", "Готово",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (!string.IsNullOrEmpty(co.CheckoutUrl))
            {
                Process.Start(new ProcessStartInfo(co.CheckoutUrl) { UseShellExecute = true });
            }

            // The balance is reread after either path, so a successful stub purchase can enable
            // the improve command.
            await RefreshCreditsAsync(ct);
        }
        catch (Exception ex)
        {
            // Any failure while ordering, checking out or opening the URL is logged and shown to
            // the user, not rethrown.
            _log.LogError(ex, "Failed to buy AI pack");
            ErrorMessage = $"Не удалось купить пакет: {ex.Message}";
        }
    }

    [RelayCommand]
    private void CopyOriginal()
    {
        if (!string.IsNullOrEmpty(OriginalMd)) Clipboard.SetText(OriginalMd);
    }

    [RelayCommand]
    private void CopyImproved()
    {
        if (!string.IsNullOrEmpty(ImprovedMd)) Clipboard.SetText(ImprovedMd);
    }

    [RelayCommand]
    private Task BuyPackAsync(CancellationToken ct) => OfferPackPurchaseAsync(ct);

    /// <summary>
    /// All four conditions must hold; for example, a selected resume with a balance of 0 keeps the
    /// button disabled until a purchase raises the balance.
    /// </summary>
    private bool CanImprove() => !IsBusy && !IsImproving && SelectedResume is not null && CreditsBalance > 0;

    partial void OnSelectedResumeChanged(ResumeModel? value) => ImproveCommand.NotifyCanExecuteChanged();
    partial void OnCreditsBalanceChanged(int value) => ImproveCommand.NotifyCanExecuteChanged();
    partial void OnIsImprovingChanged(bool value) => ImproveCommand.NotifyCanExecuteChanged();
}
