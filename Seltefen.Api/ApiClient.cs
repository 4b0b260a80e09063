/*
 * Wraps the backend's REST API as typed async calls and keeps the signed-in session in memory.
 * Every call goes through the private SendAsync pair. It serializes the body as JSON, renews the
 * access token through RefreshIfDueAsync when it is due, attaches it as a Bearer header for
 * authorized calls, and turns any non-success reply into an ApiException. Sign-in, refresh and
 * restore all end in StartSessionAsync, which saves the refresh token, replaces CurrentSession and
 * raises SessionChanged. An authorized call needs a session, so sign-in or TryRestoreSessionAsync
 * must come first. The ToModel and ToDto helpers map between wire records and core models.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Seltefen.Api.Dto;
using Seltefen.Core.Api;
using Seltefen.Core.Auth;
using Seltefen.Core.Models;
using Seltefen.License;

namespace Seltefen.Api;

/// <summary>
/// The HTTP client of the Seltefen backend. It holds the session, keeps the refresh token in
/// <see cref="ITokenStorage"/>, refreshes the access token once it is due and turns every error
/// reply into an <see cref="ApiException"/>.
/// </summary>
public sealed class ApiClient : IApiClient
{
    /// <summary>
    /// Needs a BaseAddress, because every request path built here is relative.
    /// </summary>
    private readonly HttpClient _http;
    /// <summary>
    /// Holds only the refresh token; the access token and session secret live in CurrentSession
    /// alone.
    /// </summary>
    private readonly ITokenStorage _tokenStorage;
    /// <summary>
    /// Sent with each license check.
    /// </summary>
    private readonly string _clientVersion;
    /// <summary>
    /// One-slot gate that RefreshIfDueAsync uses so only one refresh runs at a time.
    /// </summary>
    private readonly SemaphoreSlim _refreshLock = new(1, 1);

    public ApiClient(HttpClient http, ITokenStorage tokenStorage, string clientVersion)
    {
        _http = http;
        _tokenStorage = tokenStorage;
        _clientVersion = clientVersion;
    }

    /// <summary>
    /// Null until sign-in or restore succeeds, and null again after logout; it is replaced as a
    /// whole on each refresh or profile load.
    /// </summary>
    public AuthSession? CurrentSession { get; private set; }

    /// <summary>
    /// Raised with the new session after sign-in, refresh and profile load, and with null after
    /// logout.
    /// </summary>
    public event EventHandler<AuthSession?>? SessionChanged;

    // ---- Сессия ----

    public async Task<AuthSession> OauthLoginAsync(OauthProvider provider, string code, string redirectUri, CancellationToken ct = default)
    {
        // Sent unauthorized because no session exists yet; the provider name goes into the path in
        // lower case, so Google becomes api/auth/oauth/google.
        var dto = await SendAsync<TokenResponseDto>(HttpMethod.Post, $"api/auth/oauth/{provider.ToString().ToLowerInvariant()}",
            new OauthLoginRequestDto(code, redirectUri), ct, authorized: false);
        return await StartSessionAsync(dto, ct);
    }

    public async Task<TokenPair> RefreshAsync(CancellationToken ct = default)
    {
        // Refreshing needs the refresh token of the live session; with no session it fails as
        // unauthorized and never calls the server.
        var refreshToken = CurrentSession?.Tokens.RefreshToken ?? throw new ApiException("unauthorized", "Нет активной сессии.");
        return (await RefreshWithAsync(refreshToken, ct)).Tokens;
    }

    /// <summary>
    /// Shared by RefreshAsync and TryRestoreSessionAsync. The call is unauthorized, so it never
    /// enters RefreshIfDueAsync again and cannot wait on the refresh lock it may already hold.
    /// </summary>
    private async Task<AuthSession> RefreshWithAsync(string refreshToken, CancellationToken ct) =>
        await StartSessionAsync(await SendAsync<TokenResponseDto>(HttpMethod.Post, "api/auth/refresh",
            new RefreshRequestDto(refreshToken), ct, authorized: false), ct);

    public async Task LogoutAsync(CancellationToken ct = default)
    {
        // The server is told only when a session exists. If that call throws, the stored token and
        // CurrentSession stay as they were and SessionChanged is not raised.
        if (CurrentSession is { } session)
            await SendAsync(HttpMethod.Post, "api/auth/logout", new RefreshRequestDto(session.Tokens.RefreshToken), ct, authorized: false);
        await _tokenStorage.ClearAsync(ct);
        CurrentSession = null;
        SessionChanged?.Invoke(this, null);
    }

    public async Task<bool> TryRestoreSessionAsync(CancellationToken ct = default)
    {
        // Reads the token that the last StartSessionAsync saved; null or empty means there is no
        // saved sign-in.
        var refreshToken = await _tokenStorage.LoadRefreshTokenAsync(ct);
        if (string.IsNullOrEmpty(refreshToken)) return false;
        // Only ApiException counts as a rejected token. Other failures, such as a network error
        // from HttpClient, propagate and keep the stored token for a later try.
        try
        {
            // A successful refresh goes through StartSessionAsync, so the new refresh token
            // replaces the stored one.
            await RefreshWithAsync(refreshToken, ct);
            return true;
        }
        catch (ApiException)
        {
            // The stored token is no longer accepted: forget it, the user signs in again.
            await _tokenStorage.ClearAsync(ct);
            return false;
        }
    }

    public async Task<AuthSession> GetMeAsync(CancellationToken ct = default)
    {
        // Authorized, so with no session it throws unauthorized before CurrentSession is read
        // below.
        var user = await SendAsync<UserDto>(HttpMethod.Get, "api/me", null, ct);
        // CurrentSession is read after the await, so any tokens refreshed during the call are
        // kept; only the email and name change.
        var session = CurrentSession! with { Email = user.Email, FullName = user.FullName };
        CurrentSession = session;
        SessionChanged?.Invoke(this, session);
        return session;
    }

    private async Task<AuthSession> StartSessionAsync(TokenResponseDto dto, CancellationToken ct)
    {
        // The pair is stamped with the time it was received; RefreshIfDueAsync later asks it
        // whether the access token has expired at the current time.
        var tokens = new TokenPair(dto.AccessToken, dto.RefreshToken, dto.SessionSecret, dto.ExpiresIn, DateTimeOffset.UtcNow);
        var session = new AuthSession(dto.User.Email, dto.User.FullName, tokens);
        // The token is saved before the session is published. If saving throws, CurrentSession
        // keeps its old value and no event fires.
        await _tokenStorage.SaveRefreshTokenAsync(tokens.RefreshToken, ct);
        CurrentSession = session;
        SessionChanged?.Invoke(this, session);
        return session;
    }

    // ---- Резюме ----

    public async Task<IReadOnlyList<ResumeModel>> ListResumesAsync(CancellationToken ct = default) =>
        (await SendAsync<ResumeListResponse>(HttpMethod.Get, "api/resumes", null, ct)).Items.Select(ToModel).ToList();

    /// <summary>
    /// Posts the whole item list and returns the resume list the server sends back, mapped through
    /// ToModel; a null title is sent as null.
    /// </summary>
    public async Task<IReadOnlyList<ResumeModel>> SyncResumesAsync(IReadOnlyList<(string HhResumeId, string Url, string? Title)> items, CancellationToken ct = default)
    {
        var body = new ResumeSyncRequest(items.Select(i => new ResumeSyncItemDto(i.HhResumeId, i.Url, i.Title!)).ToList());
        return (await SendAsync<ResumeListResponse>(HttpMethod.Post, "api/resumes/sync", body, ct)).Items.Select(ToModel).ToList();
    }

    /// <summary>
    /// Returns the updated resume as the server sends it back.
    /// </summary>
    public async Task<ResumeModel> SetResumeHiddenAsync(long resumeId, bool hidden, CancellationToken ct = default) =>
        ToModel(await SendAsync<ResumeDto>(HttpMethod.Patch, $"api/resumes/{resumeId}/hidden", new ResumeSetHiddenRequest(hidden), ct));

    /// <summary>
    /// Null arguments are sent as null; keywords are copied into a list for the request body.
    /// </summary>
    public async Task<ResumeModel> RefreshResumeAsync(long resumeId, string? title, IReadOnlyList<string>? keywords, string? fullText, string? summary, CancellationToken ct = default) =>
        ToModel(await SendAsync<ResumeDto>(HttpMethod.Post, $"api/resumes/{resumeId}/refresh",
            new ResumeRefreshRequest(title, keywords?.ToList(), fullText, summary), ct));

    // ---- Стратегии ----

    public async Task<IReadOnlyList<StrategyModel>> ListStrategiesAsync(CancellationToken ct = default) =>
        (await SendAsync<StrategyListResponse>(HttpMethod.Get, "api/strategies", null, ct)).Items.Select(ToModel).ToList();

    /// <summary>
    /// Enum settings travel as their wire strings, and each source keeps its own optional resume
    /// id.
    /// </summary>
    public async Task<StrategyModel> CreateStrategyAsync(string name, StartMode startMode, IntensityMode intensity, int dailyLimit,
        LetterMode letterMode, string? staticLetter, RelevanceMode relevanceMode, bool aiResumeSelect, long? fallbackResumeId,
        IReadOnlyList<(string Url, long? ResumeId)> sources, CancellationToken ct = default)
    {
        var body = new StrategyCreateRequest(name, startMode.ToWireString(), intensity.ToWireString(), dailyLimit,
            letterMode.ToWireString(), staticLetter!, relevanceMode.ToWireString(), aiResumeSelect, fallbackResumeId,
            sources.Select(s => new SearchSourceRequest(s.Url, s.ResumeId)).ToList());
        return ToModel(await SendAsync<StrategyDto>(HttpMethod.Post, "api/strategies", body, ct));
    }

    public Task<StrategyModel> StartStrategyAsync(long strategyId, CancellationToken ct = default) => StrategyActionAsync(strategyId, "start", ct);

    public Task<StrategyModel> StopStrategyAsync(long strategyId, CancellationToken ct = default) => StrategyActionAsync(strategyId, "stop", ct);

    public Task<StrategyModel> SeedCompleteStrategyAsync(long strategyId, CancellationToken ct = default) => StrategyActionAsync(strategyId, "seed-complete", ct);

    /// <summary>
    /// Covers start, stop and seed-complete with a POST that has no body; strategy 7 with start
    /// goes to api/strategies/7/start.
    /// </summary>
    private async Task<StrategyModel> StrategyActionAsync(long strategyId, string action, CancellationToken ct) =>
        ToModel(await SendAsync<StrategyDto>(HttpMethod.Post, $"api/strategies/{strategyId}/{action}", null, ct));

    /// <summary>
    /// Uses the non-generic SendAsync, so any success reply is enough and no body is read.
    /// </summary>
    public Task DeleteStrategyAsync(long strategyId, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Delete, $"api/strategies/{strategyId}", null, ct);

    // ---- Вакансии и отклики ----

    public async Task<CheckBatchResult> CheckVacanciesBatchAsync(long strategyId, IReadOnlyList<VacancyCardSummary> vacancies, CancellationToken ct = default)
    {
        // The strategy id goes both in the path and in the body.
        var body = new VacancyCheckBatchRequest(strategyId,
            vacancies.Select(v => new VacancyMetaInDto(v.VacancyId, v.Title, v.Employer, v.Url)).ToList());
        var dto = await SendAsync<VacancyCheckBatchResponse>(HttpMethod.Post, $"api/strategies/{strategyId}/check-batch", body, ct);
        // Each returned action string is parsed into the core enum; the remaining daily limit is
        // passed through as sent.
        return new CheckBatchResult(dto.DailyLimitRemaining,
            dto.Actions.Select(a => new VacancyDecisionModel(a.VacancyId, VacancyActionExtensions.Parse(a.Action), a.ResumeId, a.Reason)).ToList());
    }

    /// <summary>
    /// Returns only the Seeded count from the reply.
    /// </summary>
    public async Task<int> SeedIgnoreVacanciesAsync(long strategyId, IReadOnlyList<string> vacancyIds, CancellationToken ct = default) =>
        (await SendAsync<VacancySeedIgnoreResponse>(HttpMethod.Post, "api/vacancies/seed-ignore",
            new VacancySeedIgnoreRequest(strategyId, vacancyIds.ToList()), ct)).Seeded;

    /// <summary>
    /// Returns the intent id and expiry from the server; ConfirmAppliedAsync later reports the
    /// outcome for an intent id.
    /// </summary>
    public async Task<AppliedIntent> IssueIntentAsync(long strategyId, string vacancyId, long resumeId,
        string? title = null, string? employer = null, string? url = null, CancellationToken ct = default)
    {
        var dto = await SendAsync<AppliedIntentResponseDto>(HttpMethod.Post, "api/applied/intent",
            new AppliedIntentRequestDto(strategyId, vacancyId, resumeId, title!, employer!, url!), ct);
        return new AppliedIntent(dto.IntentId, dto.ExpiresIn);
    }

    /// <summary>
    /// The status goes out as its wire string; a success reply is enough and no body is read.
    /// </summary>
    public Task ConfirmAppliedAsync(Guid intentId, ApplyStatus status, string? title = null, string? employer = null,
        string? url = null, string? note = null, bool letterUsed = false, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post, "api/applied/confirm",
            new AppliedConfirmRequestDto(intentId, status.ToWireString(), title!, employer!, url!, note!, letterUsed), ct);

    public async Task<HistoryPage> GetHistoryAsync(int limit = 50, int offset = 0, ApplyStatus? status = null, long? strategyId = null, CancellationToken ct = default)
    {
        // Builds the query by hand and appends each filter only when it is given. Limit 20, offset
        // 40, no status and strategy 5 give api/history?limit=20&offset=40&strategy_id=5.
        var query = $"api/history?limit={limit}&offset={offset}";
        if (status is { } st) query += "&status=" + st.ToWireString();
        if (strategyId is { } id) query += "&strategy_id=" + id;
        var dto = await SendAsync<HistoryResponse>(HttpMethod.Get, query, null, ct);
        // Status strings are parsed into ApplyStatus; Total and NextOffset are passed through for
        // paging.
        return new HistoryPage(
            dto.Items.Select(i => new HistoryItem(i.Id, i.VacancyId, i.Title, i.Employer, i.Url, ApplyStatusExtensions.Parse(i.Status),
                i.ResumeId, i.LetterUsed, i.AppliedAt, i.Note)).ToList(),
            dto.Total, dto.NextOffset);
    }

    // ---- Лицензия и платежи ----

    public async Task<LicenseCheckResult> CheckLicenseAsync(string? machineName = null, string? osVersion = null, CancellationToken ct = default)
    {
        // The hardware id is computed on every check. A null machine name or OS version falls back
        // to the values of the current environment.
        var body = new LicenseCheckRequest(HwidProvider.ComputeHwid(), machineName ?? Environment.MachineName,
            osVersion ?? Environment.OSVersion.VersionString, _clientVersion);
        var dto = await SendAsync<LicenseCheckResponse>(HttpMethod.Post, "api/license/check", body, ct);
        var s = dto.Subscription;
        // Copies the plan limits field by field into the core record.
        var limits = new SubscriptionLimits(s.Limits.MaxStrategies, s.Limits.DailyLimit, s.Limits.Intensities, s.Limits.LetterModes, s.Limits.AiFeatures);
        return new LicenseCheckResult(
            new SubscriptionInfo(SubscriptionEnumExtensions.ParsePlan(s.Plan), SubscriptionEnumExtensions.ParseStatus(s.Status), s.ExpiresAt, limits),
            HwidStatusExtensions.Parse(dto.HwidStatus));
    }

    /// <summary>
    /// Payment kinds are parsed into the core enum; the status string stays as sent.
    /// </summary>
    public async Task<IReadOnlyList<PaymentItem>> ListPaymentsAsync(CancellationToken ct = default) =>
        (await SendAsync<PaymentsResponseDto>(HttpMethod.Get, "api/payments", null, ct)).Items
            .Select(p => new PaymentItem(p.Id, PaymentKindExtensions.Parse(p.Kind), p.Title, p.AmountKopecks, p.Status, p.CreatedAt, p.PaidAt))
            .ToList();

    /// <summary>
    /// The config goes out through ToDto, the same mapping UpgradeStrategyQuoteAsync uses.
    /// </summary>
    public async Task<PriceQuote> QuoteStrategyAsync(StrategyPricingConfig config, CancellationToken ct = default)
    {
        var dto = await SendAsync<PriceQuoteResponseDto>(HttpMethod.Post, "api/strategies/quote", new PriceQuoteRequestDto(ToDto(config)), ct);
        return new PriceQuote(dto.BaseKopecks, dto.OptionsKopecks,
            dto.Breakdown.Select(b => new PriceBreakdownLine(b.Code, b.Label, b.Kopecks)).ToList(),
            dto.PeriodPrices.Select(p => new PeriodPrice(p.Days, p.Multiplier, p.BaseKopecks, p.OptionsKopecks, p.TotalKopecks, p.DiscountPercent)).ToList());
    }

    /// <summary>
    /// The promo code may be null; the created order comes back through the order ToModel.
    /// </summary>
    public async Task<StrategyOrder> CreateStrategyOrderAsync(long strategyId, int periodDays, string? promoCode = null, CancellationToken ct = default) =>
        ToModel(await SendAsync<StrategyOrderDto>(HttpMethod.Post, $"api/strategies/{strategyId}/orders",
            new CreateStrategyOrderRequestDto(periodDays, promoCode), ct));

    /// <summary>
    /// Quotes a change to newConfig for an existing strategy; all amounts and flags are passed
    /// through unchanged.
    /// </summary>
    public async Task<UpgradeQuote> UpgradeStrategyQuoteAsync(long strategyId, StrategyPricingConfig newConfig, CancellationToken ct = default)
    {
        var dto = await SendAsync<UpgradeQuoteResponseDto>(HttpMethod.Post, $"api/strategies/{strategyId}/upgrade-quote",
            new UpgradeQuoteRequestDto(ToDto(newConfig)), ct);
        return new UpgradeQuote(dto.ExtraKopecks, dto.NewTotalForRemainingKopecks, dto.OldTotalForRemainingKopecks, dto.RemainingDays, dto.RequiresPayment);
    }

    /// <summary>
    /// The order kind is sent both as a path segment and in the body; IsStub and the checkout URL
    /// are passed to the caller as received.
    /// </summary>
    public async Task<CheckoutResult> CheckoutOrderAsync(OrderKind kind, long orderId, CancellationToken ct = default)
    {
        var dto = await SendAsync<CheckoutResponseDto>(HttpMethod.Post, $"api/checkout/{kind.ToWireString()}/{orderId}",
            new CheckoutRequestDto(kind.ToWireString(), orderId), ct);
        return new CheckoutResult(dto.PaymentId, dto.AmountKopecks, dto.Status, dto.CheckoutUrl, dto.IsStub);
    }

    /// <summary>
    /// Unlike the other list calls, this reply is a bare JSON array rather than an object with
    /// Items.
    /// </summary>
    public async Task<IReadOnlyList<StrategyOrder>> ListStrategyOrdersAsync(long strategyId, CancellationToken ct = default) =>
        (await SendAsync<List<StrategyOrderDto>>(HttpMethod.Get, $"api/strategies/{strategyId}/orders", null, ct)).Select(ToModel).ToList();

    // ---- ИИ ----

    public async Task<IReadOnlyList<AiPackOption>> ListAiPackOptionsAsync(CancellationToken ct = default) =>
        (await SendAsync<AiPackOptionsResponseDto>(HttpMethod.Get, "api/ai/packs", null, ct)).Packs
            .Select(p => new AiPackOption(p.Generations, p.Kopecks)).ToList();

    /// <summary>
    /// Returns only the balance field.
    /// </summary>
    public async Task<int> GetAiCreditsBalanceAsync(CancellationToken ct = default) =>
        (await SendAsync<AiCreditsResponseDto>(HttpMethod.Get, "api/ai/credits", null, ct)).Balance;

    public async Task<AiPackOrder> CreateAiPackOrderAsync(int generationsCount, CancellationToken ct = default)
    {
        // The order status string is parsed into the core enum; everything else is passed through.
        var o = await SendAsync<AiPackOrderDto>(HttpMethod.Post, "api/ai/packs/orders", new CreateAiPackOrderRequestDto(generationsCount), ct);
        return new AiPackOrder(o.Id, o.UserId, o.GenerationsCount, o.AmountKopecks, AiPackOrderStatusExtensions.Parse(o.Status),
            o.YookassaPaymentId, o.CreatedAt, o.PaidAt);
    }

    public async Task<ResumeImproveResult> AiImproveResumeAsync(long resumeId, string? extraInstructions, CancellationToken ct = default)
    {
        var r = await SendAsync<ResumeImproveResponseDto>(HttpMethod.Post, $"api/resumes/{resumeId}/improve",
            new ResumeImproveRequestDto(extraInstructions), ct);
        return new ResumeImproveResult(r.OriginalMd, r.ImprovedMd, r.TokensUsed, r.CreditsRemaining, r.GenerationId);
    }

    public async Task<string?> GenerateLlmLetterAsync(long strategyId, long resumeId, string vacancyId,
        string? title, string? employer, string? url, CancellationToken ct = default)
    {
        // A null title is sent as an empty string, while employer and url may stay null.
        var r = await SendAsync<LetterGenerateResponseDto>(HttpMethod.Post, "api/ai/letter",
            new LetterGenerateRequestDto(strategyId, vacancyId, title ?? "", employer, url, resumeId), ct);
        // A blank or whitespace-only letter from the server comes back as null.
        return string.IsNullOrWhiteSpace(r.Letter) ? null : r.Letter;
    }

    /// <summary>
    /// The relevance mode is sent as its wire string, and the server's boolean is returned as it
    /// is.
    /// </summary>
    public async Task<bool> CheckRelevanceAsync(long strategyId, long resumeId, string vacancyTitle, RelevanceMode mode, string? vacancyDescription, CancellationToken ct = default) =>
        (await SendAsync<RelevanceCheckResponseDto>(HttpMethod.Post, "api/ai/relevance",
            new RelevanceCheckRequestDto(strategyId, vacancyTitle, resumeId, mode.ToWireString(), vacancyDescription), ct)).Relevant;

    /// <summary>
    /// Returns the resume id the server picks.
    /// </summary>
    public async Task<long> SelectResumeAsync(long strategyId, string vacancyTitle, string? vacancyEmployer, CancellationToken ct = default) =>
        (await SendAsync<ResumeSelectResponseDto>(HttpMethod.Post, "api/ai/select-resume",
            new ResumeSelectRequestDto(strategyId, vacancyTitle, vacancyEmployer!), ct)).ResumeId;

    // ---- Транспорт ----

    private async Task<T> SendAsync<T>(HttpMethod method, string path, object? body, CancellationToken ct, bool authorized = true)
    {
        // The response is disposed once its JSON body has been read; the inner SendAsync has
        // already thrown for error replies.
        using var response = await SendAsync(method, path, body, ct, authorized);
        return (await response.Content.ReadFromJsonAsync<T>(ct))!;
    }

    private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, object? body, CancellationToken ct, bool authorized = true)
    {
        using var request = new HttpRequestMessage(method, path);
        // A null body sends no content, as for GET requests and the strategy action POSTs.
        if (body is not null) request.Content = JsonContent.Create(body, body.GetType());
        if (authorized)
        {
            // The token is checked, and renewed when due, before it is read, so the header carries
            // the current access token; with no session this throws unauthorized.
            await RefreshIfDueAsync(ct);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", CurrentSession!.Tokens.AccessToken);
        }

        var response = await _http.SendAsync(request, ct);
        // A success response is returned undisposed; the generic SendAsync disposes its own.
        if (response.IsSuccessStatusCode) return response;
        using (response)
        {
            ErrorResponseDto? error = null;
            // A body that is not the expected error JSON is ignored here, so the status code still
            // reaches the exception.
            try { error = await response.Content.ReadFromJsonAsync<ErrorResponseDto>(ct); }
            catch (Exception ex) when (ex is System.Text.Json.JsonException or NotSupportedException) { }
            // Falls back to the status code and reason phrase: a 502 with no usable error body
            // gives the code http_502 and whatever reason phrase the reply carries.
            throw new ApiException(error?.Error ?? "http_" + (int)response.StatusCode, error?.Message ?? response.ReasonPhrase ?? "");
        }
    }

    /// <summary>
    /// Refreshes the access token when TokenPair says it is due; concurrent callers wait for one
    /// refresh rather than each spending the refresh token.
    /// </summary>
    private async Task RefreshIfDueAsync(CancellationToken ct)
    {
        // Authorized calls need a session; without one they fail before anything is sent.
        if (CurrentSession is null) throw new ApiException("unauthorized", "Требуется вход.");
        // Fast path that skips the lock while the token is still valid.
        if (!CurrentSession.Tokens.IsAccessExpired(DateTimeOffset.UtcNow)) return;
        await _refreshLock.WaitAsync(ct);
        try
        {
            // Checked again under the lock, so callers that queued behind a refresh see the new
            // tokens and skip a second one.
            if (CurrentSession.Tokens.IsAccessExpired(DateTimeOffset.UtcNow)) await RefreshAsync(ct);
        }
        finally
        {
            // Released in finally, so a failed refresh does not leave later calls waiting forever.
            _refreshLock.Release();
        }
    }

    // ---- DTO → модели ----

    private static StrategyConfigForQuoteDto ToDto(StrategyPricingConfig c) =>
        new(c.DailyLimit, c.Intensity.ToWireString(), c.RelevanceMode.ToWireString(), c.AiResumeSelect, c.LetterMode.ToWireString());

    /// <summary>
    /// Null Keywords become an empty list.
    /// </summary>
    private static ResumeModel ToModel(ResumeDto r) =>
        new(r.Id, r.HhUrl, r.HhResumeId, r.Name, r.Title, r.Keywords ?? [], r.Summary, r.StaticLetter,
            r.IsArchivedOnHh, r.IsHidden, r.IsActive, r.FetchedAt, r.CreatedAt, r.UpdatedAt);

    /// <summary>
    /// Enum strings are parsed into core enums, and null Sources become an empty list.
    /// </summary>
    private static StrategyModel ToModel(StrategyDto s) =>
        new(s.Id, s.Name, s.IsEnabled, StrategyEnumExtensions.ParseStartMode(s.StartMode), s.SeedCompletedAt,
            StrategyEnumExtensions.ParseIntensity(s.Intensity), s.DailyLimit, StrategyEnumExtensions.ParseLetterMode(s.LetterMode),
            s.StaticLetter, StrategyEnumExtensions.ParseRelevanceMode(s.RelevanceMode), s.AiResumeSelect, s.FallbackResumeId,
            StrategyPausedReasonExtensions.Parse(s.PausedReason), s.PaidUntil, s.IsFrozen,
            (s.Sources ?? []).Select(x => new SearchSourceModel(x.Id, x.Url, x.ResumeId, x.SortOrder)).ToList(),
            s.CreatedAt, s.UpdatedAt);

    /// <summary>
    /// The order status string is parsed; amounts, ids and dates pass through unchanged.
    /// </summary>
    private static StrategyOrder ToModel(StrategyOrderDto o) =>
        new(o.Id, o.UserId, o.StrategyId, o.PeriodDays, o.BaseKopecks, o.OptionsKopecks, o.DiscountKopecks, o.TotalKopecks,
            o.ParentOrderId, StrategyOrderStatusExtensions.Parse(o.Status), o.YookassaPaymentId, o.CreatedAt, o.PaidAt, o.ActivatesUntil);
}
