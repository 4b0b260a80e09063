/*
 * Declares the agent's whole contract with the backend: OAuth sign-in and session restore, resume
 * sync, the strategy lifecycle, vacancy checks, a two-step intent-then-confirm record of each
 * application, history, licensing, payments and AI services. The session is the shared state.
 * Login, refresh, restore and logout change CurrentSession and announce it through SessionChanged,
 * and every other call runs within that session. For each search page a caller checks the batch.
 * For each vacancy it processes, it issues an intent before applying, then confirms the outcome
 * with that intent's Guid. A strategy purchase goes quote, order, then checkout.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Seltefen.Core.Auth;
using Seltefen.Core.Models;

namespace Seltefen.Core.Api;

/// <summary>HTTP-клиент к бэкенду Seltefen. Один экземпляр на процесс агента.</summary>
public interface IApiClient
{
    /// <summary>
    /// Nullable, so code reading it must handle having no session.
    /// </summary>
    AuthSession? CurrentSession { get; }

    /// <summary>
    /// Carries the new session or null, so listeners can follow sign-in and sign-out without
    /// polling CurrentSession.
    /// </summary>
    event EventHandler<AuthSession?>? SessionChanged;

    /// <summary>
    /// The redirectUri goes with the code because OAuth code exchange requires the same redirect
    /// URI used when the code was issued.
    /// </summary>
    Task<AuthSession> OauthLoginAsync(OauthProvider provider, string code, string redirectUri, CancellationToken ct = default);
    /// <summary>
    /// Returns a new TokenPair, which becomes due again once its IsAccessExpired turns true.
    /// </summary>
    Task<TokenPair> RefreshAsync(CancellationToken ct = default);
    Task LogoutAsync(CancellationToken ct = default);

    /// <summary>Поднимает сессию из сохранённого refresh-токена (при старте приложения). true, если получилось.</summary>
    Task<bool> TryRestoreSessionAsync(CancellationToken ct = default);
    Task<AuthSession> GetMeAsync(CancellationToken ct = default);

    Task<IReadOnlyList<ResumeModel>> ListResumesAsync(CancellationToken ct = default);
    /// <summary>Синхронизирует резюме текущего пользователя.</summary>
    Task<IReadOnlyList<ResumeModel>> SyncResumesAsync(IReadOnlyList<(string HhResumeId, string Url, string? Title)> items, CancellationToken ct = default);

    /// <summary>Скрывает/возвращает резюме в общем списке выбора.</summary>
    Task<ResumeModel> SetResumeHiddenAsync(long resumeId, bool hidden, CancellationToken ct = default);
    /// <summary>
    /// Title, keywords, full text and summary are each optional, and the updated resume model comes
    /// back.
    /// </summary>
    Task<ResumeModel> RefreshResumeAsync(long resumeId, string? title, IReadOnlyList<string>? keywords, string? fullText, string? summary, CancellationToken ct = default);

    Task<IReadOnlyList<StrategyModel>> ListStrategiesAsync(CancellationToken ct = default);
    /// <summary>
    /// Each source pairs a search URL with an optional resume id, and fallbackResumeId may also be
    /// null. Going by LetterMode, staticLetter matters only in the Static mode.
    /// </summary>
    Task<StrategyModel> CreateStrategyAsync(string name, StartMode startMode, IntensityMode intensity, int dailyLimit,
        LetterMode letterMode, string? staticLetter, RelevanceMode relevanceMode, bool aiResumeSelect, long? fallbackResumeId,
        IReadOnlyList<(string Url, long? ResumeId)> sources, CancellationToken ct = default);
    Task<StrategyModel> StartStrategyAsync(long strategyId, CancellationToken ct = default);
    Task<StrategyModel> StopStrategyAsync(long strategyId, CancellationToken ct = default);
    /// <summary>Сид прогресса при первом запуске: отметить увиденное за 24ч как SkippedLetter.</summary>
    Task<StrategyModel> SeedCompleteStrategyAsync(long strategyId, CancellationToken ct = default);
    Task DeleteStrategyAsync(long strategyId, CancellationToken ct = default);

    /// <summary>
    /// Проверка сразу пачки вакансий (страница выдачи).
    /// Один HTTP-запрос на пачку.
    /// </summary>
    Task<CheckBatchResult> CheckVacanciesBatchAsync(long strategyId, IReadOnlyList<VacancyCardSummary> vacancies, CancellationToken ct = default);

    Task<int> SeedIgnoreVacanciesAsync(long strategyId, IReadOnlyList<string> vacancyIds, CancellationToken ct = default);

    /// <summary>
    /// Called before applying, so that the later ConfirmAppliedAsync has an intent Guid to close.
    /// Title, employer and url are optional.
    /// </summary>
    Task<AppliedIntent> IssueIntentAsync(long strategyId, string vacancyId, long resumeId,
        string? title = null, string? employer = null, string? url = null, CancellationToken ct = default);
    /// <summary>
    /// Closes an intent with the final ApplyStatus. letterUsed defaults to false, so a caller that
    /// sent a letter must pass true. The note holds details, as for Error.
    /// </summary>
    Task ConfirmAppliedAsync(Guid intentId, ApplyStatus status, string? title = null, string? employer = null,
        string? url = null, string? note = null, bool letterUsed = false, CancellationToken ct = default);

    /// <summary>
    /// Pages by limit and offset, 50 and 0 by default, so the second page of 50 uses offset 50. A
    /// status or strategyId that is set narrows the list.
    /// </summary>
    Task<HistoryPage> GetHistoryAsync(int limit = 50, int offset = 0, ApplyStatus? status = null, long? strategyId = null, CancellationToken ct = default);

    Task<LicenseCheckResult> CheckLicenseAsync(string? machineName = null, string? osVersion = null, CancellationToken ct = default);

    Task<IReadOnlyList<PaymentItem>> ListPaymentsAsync(CancellationToken ct = default);

    // ---- Оплата стратегии и докупка AI-генераций ----

    Task<PriceQuote> QuoteStrategyAsync(StrategyPricingConfig config, CancellationToken ct = default);
    /// <summary>Создать pending-заказ на стратегию; оплата — через <see cref="CheckoutOrderAsync"/>.</summary>
    Task<StrategyOrder> CreateStrategyOrderAsync(long strategyId, int periodDays, string? promoCode = null, CancellationToken ct = default);
    /// <summary>Новая цена при смене тарифа (для реального — с дельтой от оставшихся дней; для триала — как за полный период).</summary>
    Task<UpgradeQuote> UpgradeStrategyQuoteAsync(long strategyId, StrategyPricingConfig newConfig, CancellationToken ct = default);
    /// <summary>
    /// A single entry point pays a pending order of either kind, chosen by OrderKind plus the order
    /// id.
    /// </summary>
    Task<CheckoutResult> CheckoutOrderAsync(OrderKind kind, long orderId, CancellationToken ct = default);
    Task<IReadOnlyList<StrategyOrder>> ListStrategyOrdersAsync(long strategyId, CancellationToken ct = default);
    Task<IReadOnlyList<AiPackOption>> ListAiPackOptionsAsync(CancellationToken ct = default);
    /// <summary>
    /// Counts the AI generations available; AiImproveResumeAsync spends one per call.
    /// </summary>
    Task<int> GetAiCreditsBalanceAsync(CancellationToken ct = default);
    Task<AiPackOrder> CreateAiPackOrderAsync(int generationsCount, CancellationToken ct = default);

    /// <summary>Переписать резюме через AI. Списывает 1 AI-генерацию и сохраняет новую версию резюме на сервере.</summary>
    Task<ResumeImproveResult> AiImproveResumeAsync(long resumeId, string? extraInstructions, CancellationToken ct = default);

    /// <summary>LLM-генерация сопроводительного письма под вакансию. null — сервер не смог.</summary>
    Task<string?> GenerateLlmLetterAsync(long strategyId, long resumeId, string vacancyId,
        string? title, string? employer, string? url, CancellationToken ct = default);

    // ---- Фильтрация по релевантности (режим «Профи») ----
    /// <summary>true — вакансия релевантна (не фильтруем), false — нерелевантна (Skip).</summary>
    Task<bool> CheckRelevanceAsync(long strategyId, long resumeId, string vacancyTitle, RelevanceMode mode, string? vacancyDescription, CancellationToken ct = default);

    /// <summary>AI-подбор резюме под вакансию: id лучшего резюме, или 0 если подобрать не удалось.</summary>
    Task<long> SelectResumeAsync(long strategyId, string vacancyTitle, string? vacancyEmployer, CancellationToken ct = default);
}
