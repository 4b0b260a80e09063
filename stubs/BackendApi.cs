// Backend stand-in: every route the client (Seltefen.Api.ApiClient) calls, in memory, computed
// from its input. The licence check always refuses (subscription_not_found); billing answers
// unpaid: checkout leaves orders pending, strategies unpaid and credits untouched.
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Seltefen.Api.Dto;
using Seltefen.Core.Models;
using User = Seltefen.Stubs.BackendState.User;

namespace Seltefen.Stubs;

internal static class BackendApi
{
    private sealed class ApiError(int status, string code, string message) : Exception(message)
    {
        public int Status { get; } = status;
        public string Code { get; } = code;
    }

    private static ApiError NotFound() => new(404, "not_found", "not found");

    public static void Map(WebApplication app, BackendState db)
    {
        // Every handler runs under one lock, and an ApiError becomes the {error, message} reply.
        void Route(string method, string pattern, Func<HttpContext, User?, object?> handler, bool anonymous = false) =>
            app.MapMethods(pattern, [method], async (HttpContext ctx) =>
            {
                try
                {
                    var body = await ReadBodyAsync(ctx);
                    ctx.Items["body"] = body;
                    object? result;
                    lock (db.Gate)
                    {
                        var user = anonymous ? null : Authenticate(db, ctx);
                        result = handler(ctx, user);
                    }
                    return result is null ? Results.NoContent() : Results.Json(result);
                }
                catch (ApiError e)
                {
                    return Results.Json(new ErrorResponseDto(e.Code, e.Message), statusCode: e.Status);
                }
            });
        T Body<T>(HttpContext ctx) => System.Text.Json.JsonSerializer.Deserialize<T>((string)ctx.Items["body"]!)!;

        // ---- auth ----
        Route("POST", "/api/auth/oauth/{provider}", (ctx, _) =>
        {
            var req = Body<OauthLoginRequestDto>(ctx);
            var provider = (string)ctx.Request.RouteValues["provider"]!;
            if (!db.IssuedCodes.Remove(req.Code, out var issued) || issued.Provider != provider || issued.RedirectUri != req.RedirectUri)
                throw new ApiError(400, "oauth_exchange_failed", "code was not issued for this provider and redirect URI");
            if (!db.Users.TryGetValue(issued.Email, out var user))
                db.Users[issued.Email] = user = new User { Email = issued.Email, FullName = issued.Name };
            return IssueTokens(db, user);
        }, anonymous: true);
        Route("POST", "/api/auth/refresh", (ctx, _) =>
        {
            if (!db.RefreshTokens.Remove(Body<RefreshRequestDto>(ctx).RefreshToken, out var user))
                throw new ApiError(401, "invalid_refresh_token", "refresh token is not valid");
            return IssueTokens(db, user);
        }, anonymous: true);
        Route("POST", "/api/auth/logout", (ctx, _) =>
        {
            db.RefreshTokens.Remove(Body<RefreshRequestDto>(ctx).RefreshToken);
            return null;
        }, anonymous: true);
        Route("GET", "/api/me", (_, u) => new UserDto(u!.Email, u.FullName));

        // ---- résumés ----
        Route("GET", "/api/resumes", (_, u) => new ResumeListResponse(u!.Resumes.Select(ToDto).ToList()));
        Route("POST", "/api/resumes/sync", (ctx, u) =>
        {
            var items = Body<ResumeSyncRequest>(ctx).Items;
            foreach (var i in items)
            {
                var r = u!.Resumes.FirstOrDefault(x => x.HhResumeId == i.HhResumeId);
                if (r is null)
                    u.Resumes.Add(new BackendState.Resume { Id = db.NextId(), HhResumeId = i.HhResumeId, HhUrl = i.HhUrl, Title = i.Title, Name = i.Name });
                else
                {
                    r.HhUrl = i.HhUrl;
                    r.Title = i.Title;
                    r.IsArchivedOnHh = false;
                    r.UpdatedAt = DateTimeOffset.UtcNow;
                }
            }
            // Résumés no longer listed on hh.ru are kept, as archived there.
            foreach (var r in u!.Resumes.Where(r => items.All(i => i.HhResumeId != r.HhResumeId)))
                r.IsArchivedOnHh = true;
            return new ResumeListResponse(u.Resumes.Select(ToDto).ToList());
        });
        Route("PATCH", "/api/resumes/{id}/hidden", (ctx, u) =>
        {
            var r = FindResume(u!, ctx);
            r.IsHidden = Body<ResumeSetHiddenRequest>(ctx).IsHidden;
            r.UpdatedAt = DateTimeOffset.UtcNow;
            return ToDto(r);
        });
        Route("POST", "/api/resumes/{id}/refresh", (ctx, u) =>
        {
            var r = FindResume(u!, ctx);
            var req = Body<ResumeRefreshRequest>(ctx);
            r.Title = req.Title ?? r.Title;
            r.Keywords = req.Keywords ?? r.Keywords;
            r.FullText = req.FullText ?? r.FullText;
            r.Summary = req.Summary ?? r.Summary;
            r.UpdatedAt = DateTimeOffset.UtcNow;
            return ToDto(r);
        });
        Route("POST", "/api/resumes/{id}/improve", (ctx, u) =>
        {
            var r = FindResume(u!, ctx);
            if (u!.Credits <= 0) throw new ApiError(403, "feature_not_available", "no AI generations left");
            u.Credits--;
            var extra = Body<ResumeImproveRequestDto>(ctx).ExtraInstructions;
            var original = ResumeMarkdown(r);
            var improved = $"# {r.Title}\n\n## Ключевые навыки\n{string.Join("\n", r.Keywords.Select(k => "- " + k))}\n\n## О себе\n"
                + $"{(string.IsNullOrWhiteSpace(r.Summary) ? "Специалист: " + r.Title : r.Summary)}"
                + (string.IsNullOrWhiteSpace(extra) ? "" : $"\n\n_Учтено: {extra}_");
            return new ResumeImproveResponseDto(original, improved, original.Length + improved.Length, u.Credits, db.NextId());
        });

        // ---- strategies ----
        Route("GET", "/api/strategies", (_, u) => new StrategyListResponse(u!.Strategies.Select(ToDto).ToList()));
        Route("POST", "/api/strategies", (ctx, u) =>
        {
            var req = Body<StrategyCreateRequest>(ctx);
            if (string.IsNullOrWhiteSpace(req.Name)) throw new ApiError(422, "validation_error", "name is required");
            var s = new BackendState.Strategy
            {
                Id = db.NextId(), Name = req.Name, StartMode = req.StartMode, Intensity = req.Intensity, DailyLimit = req.DailyLimit,
                LetterMode = req.LetterMode, StaticLetter = req.StaticLetter, RelevanceMode = req.RelevanceMode,
                AiResumeSelect = req.AiResumeSelect, FallbackResumeId = req.FallbackResumeId,
            };
            foreach (var src in req.Sources ?? []) s.Sources.Add((db.NextId(), src.Url, src.ResumeId));
            u!.Strategies.Add(s);
            return ToDto(s);
        });
        Route("POST", "/api/strategies/{id}/start", (ctx, u) => ToDto(Touch(FindStrategy(u!, ctx), s => s.IsEnabled = true)));
        Route("POST", "/api/strategies/{id}/stop", (ctx, u) => ToDto(Touch(FindStrategy(u!, ctx), s => s.IsEnabled = false)));
        Route("POST", "/api/strategies/{id}/seed-complete", (ctx, u) =>
            ToDto(Touch(FindStrategy(u!, ctx), s => s.SeedCompletedAt = DateTimeOffset.UtcNow)));
        Route("DELETE", "/api/strategies/{id}", (ctx, u) =>
        {
            u!.Strategies.Remove(FindStrategy(u, ctx));
            return null;
        });
        Route("POST", "/api/strategies/quote", (ctx, _) => Pricing.Quote(Body<PriceQuoteRequestDto>(ctx).Config));
        Route("POST", "/api/strategies/{id}/upgrade-quote", (ctx, u) =>
            Pricing.Upgrade(FindStrategy(u!, ctx), Body<UpgradeQuoteRequestDto>(ctx).NewConfig));
        Route("POST", "/api/strategies/{id}/orders", (ctx, u) =>
        {
            var s = FindStrategy(u!, ctx);
            var req = Body<CreateStrategyOrderRequestDto>(ctx);
            var period = Pricing.Quote(Pricing.ConfigOf(s)).PeriodPrices.FirstOrDefault(p => p.Days == req.PeriodDays)
                ?? throw new ApiError(422, "validation_error", "unknown period");
            var gross = period.BaseKopecks + period.OptionsKopecks;
            var order = new BackendState.StrategyOrder(db.NextId(), s.Id, period.Days, period.BaseKopecks, period.OptionsKopecks,
                gross - period.TotalKopecks, period.TotalKopecks, "pending", "", DateTimeOffset.UtcNow);
            u!.StrategyOrders.Add(order);
            return ToDto(order);
        });
        Route("GET", "/api/strategies/{id}/orders", (ctx, u) =>
        {
            var s = FindStrategy(u!, ctx);
            return u!.StrategyOrders.Where(o => o.StrategyId == s.Id).Select(ToDto).ToList();
        });
        Route("POST", "/api/strategies/{id}/check-batch", (ctx, u) =>
        {
            var s = FindStrategy(u!, ctx);
            var seen = u!.History.Where(h => h.StrategyId == s.Id).Select(h => h.VacancyId).ToHashSet();
            var applied = u.History.Where(h => h.Status is "applied" or "already_applied").Select(h => h.VacancyId).ToHashSet();
            var resumeId = s.Sources.Select(x => x.ResumeId).FirstOrDefault(x => x is not null) ?? s.FallbackResumeId;
            var actions = Body<VacancyCheckBatchRequest>(ctx).Vacancies.Select(v =>
                applied.Contains(v.VacancyId) ? Skip(v, "already_applied")
                : seen.Contains(v.VacancyId) ? Skip(v, "already_seen")
                : s.Ignored.Contains(v.VacancyId) ? Skip(v, "ignored")
                : resumeId is null ? Skip(v, "no_resume")
                : new VacancyDecisionDto(v.VacancyId, "process", resumeId, "")).ToList();
            return new VacancyCheckBatchResponse(Math.Max(0, s.DailyLimit - IntentsToday(db, s.Id)), actions);
        });

        // ---- vacancies and responses ----
        Route("POST", "/api/vacancies/seed-ignore", (ctx, u) =>
        {
            var req = Body<VacancySeedIgnoreRequest>(ctx);
            var s = u!.Strategies.FirstOrDefault(x => x.Id == req.StrategyId) ?? throw NotFound();
            var seeded = req.VacancyIds.Count(s.Ignored.Add);
            return new VacancySeedIgnoreResponse(seeded, s.Ignored.Count);
        });
        Route("POST", "/api/applied/intent", (ctx, u) =>
        {
            var req = Body<AppliedIntentRequestDto>(ctx);
            var s = u!.Strategies.FirstOrDefault(x => x.Id == req.StrategyId) ?? throw NotFound();
            if (IntentsToday(db, s.Id) >= s.DailyLimit)
                throw new ApiError(409, "limit_exceeded", $"daily limit of {s.DailyLimit} responses reached");
            var id = Guid.NewGuid();
            db.Intents[id] = new BackendState.Intent(u, s.Id, req.VacancyId, req.ResumeId, req.Title, req.Employer, req.Url, DateTimeOffset.UtcNow);
            return new AppliedIntentResponseDto(id, 600);
        });
        Route("POST", "/api/applied/confirm", (ctx, u) =>
        {
            var req = Body<AppliedConfirmRequestDto>(ctx);
            if (!db.Intents.TryGetValue(req.IntentId, out var intent) || intent.User != u) throw NotFound();
            u!.History.Add(new BackendState.HistoryEntry(db.NextId(), intent.StrategyId, intent.VacancyId,
                req.Title ?? intent.Title ?? "", req.Employer ?? intent.Employer, req.Url ?? intent.Url ?? "",
                ApplyStatusExtensions.Parse(req.Status).ToWireString(), intent.ResumeId, req.LetterUsed,
                DateTimeOffset.UtcNow, req.Note));
            return null;
        });
        Route("GET", "/api/history", (ctx, u) =>
        {
            var q = ctx.Request.Query;
            int limit = int.Parse(q["limit"].FirstOrDefault() ?? "50"), offset = int.Parse(q["offset"].FirstOrDefault() ?? "0");
            var items = u!.History.AsEnumerable().Reverse()
                .Where(h => q["status"].FirstOrDefault() is not { } st || h.Status == st)
                .Where(h => q["strategy_id"].FirstOrDefault() is not { } sid || h.StrategyId == long.Parse(sid)).ToList();
            var page = items.Skip(offset).Take(limit).Select(h => new HistoryItemDto(h.Id, h.VacancyId, h.Title, h.Employer!, h.Url,
                h.Status, h.ResumeId, h.LetterUsed, h.AppliedAt, h.Note!)).ToList();
            return new HistoryResponse(page, items.Count, offset + page.Count < items.Count ? offset + page.Count : null);
        });

        // ---- licence and billing ----
        Route("POST", "/api/license/check", (_, _) =>
            throw new ApiError(403, "subscription_not_found", "no active subscription"));
        Route("POST", "/api/checkout/{kind}/{id}", (ctx, u) =>
        {
            var req = Body<CheckoutRequestDto>(ctx);
            var (title, amount) = req.Kind switch
            {
                "strategy" => u!.StrategyOrders.FirstOrDefault(o => o.Id == req.OrderId) is { } o
                    ? ($"Стратегия «{u.Strategies.FirstOrDefault(s => s.Id == o.StrategyId)?.Name}», {o.PeriodDays} дн.", o.TotalKopecks)
                    : throw NotFound(),
                "ai_pack" => u!.AiPackOrders.FirstOrDefault(o => o.Id == req.OrderId) is { } p
                    ? ($"{p.GenerationsCount} ИИ-генераций", p.AmountKopecks)
                    : throw NotFound(),
                _ => throw NotFound(),
            };
            var payment = new BackendState.Payment(db.NextId(), req.Kind, title, amount, "pending", DateTimeOffset.UtcNow);
            u.Payments.Add(payment);
            var paymentId = "stub-" + payment.Id;
            var i = u.StrategyOrders.FindIndex(o => o.Id == req.OrderId && req.Kind == "strategy");
            if (i >= 0) u.StrategyOrders[i] = u.StrategyOrders[i] with { PaymentId = paymentId };
            return new CheckoutResponseDto(paymentId, amount, "pending",
                $"{ctx.Request.Scheme}://{ctx.Request.Host}/pay/{paymentId}", false);
        });
        Route("GET", "/api/payments", (_, u) => new PaymentsResponseDto(u!.Payments.Select(p =>
            new PaymentItemDto(p.Id, p.Kind, p.Title, p.AmountKopecks, p.Status, p.CreatedAt, null)).ToList()));
        app.MapGet("/pay/{id}", (string id) =>
        {
            lock (db.Gate) db.OpenedPayPages.Add(id);
            return Results.Content(
                "<html><body>Оплата недоступна: это заглушка биллинга, заказ остаётся неоплаченным.</body></html>", "text/html; charset=utf-8");
        });

        // ---- AI ----
        Route("GET", "/api/ai/packs", (_, _) => new AiPackOptionsResponseDto(Pricing.AiPacks.Select(p => new AiPackOptionDto(p.Generations, p.Kopecks)).ToList()));
        Route("GET", "/api/ai/credits", (_, u) => new AiCreditsResponseDto(u!.Credits, DateTimeOffset.UtcNow));
        Route("POST", "/api/ai/packs/orders", (ctx, u) =>
        {
            var count = Body<CreateAiPackOrderRequestDto>(ctx).GenerationsCount;
            var pack = Pricing.AiPacks.FirstOrDefault(p => p.Generations == count);
            if (pack == default) throw new ApiError(422, "validation_error", "unknown pack");
            var order = new BackendState.AiPackOrder(db.NextId(), count, pack.Kopecks, "pending", DateTimeOffset.UtcNow);
            u!.AiPackOrders.Add(order);
            return new AiPackOrderDto(order.Id, 0, count, pack.Kopecks, order.Status, null, order.CreatedAt, null);
        });
        Route("POST", "/api/ai/letter", (ctx, u) =>
        {
            var req = Body<LetterGenerateRequestDto>(ctx);
            var r = u!.Resumes.FirstOrDefault(x => x.Id == req.ResumeId) ?? throw NotFound();
            var letter = $"Здравствуйте! Меня заинтересовала вакансия «{req.Title}»"
                + (string.IsNullOrWhiteSpace(req.Employer) ? "" : $" в компании {req.Employer}")
                + $". Мой опыт — {r.Title}" + (r.Keywords.Count > 0 ? $", навыки: {string.Join(", ", r.Keywords)}" : "")
                + $". Буду рад обсудить. {u.FullName}";
            return new LetterGenerateResponseDto(letter, letter.Length);
        });
        Route("POST", "/api/ai/relevance", (ctx, u) =>
        {
            var req = Body<RelevanceCheckRequestDto>(ctx);
            var r = u!.Resumes.FirstOrDefault(x => x.Id == req.ResumeId) ?? throw NotFound();
            var vacancy = req.VacancyTitle + (req.Mode == "title_and_text" ? " " + req.VacancyDescription : "");
            var overlap = Overlap(Words(r.Title).Concat(r.Keywords.SelectMany(Words)), vacancy);
            return new RelevanceCheckResponseDto(overlap > 0, Math.Min(1.0, overlap / 3.0), vacancy.Length);
        });
        Route("POST", "/api/ai/select-resume", (ctx, u) =>
        {
            var req = Body<ResumeSelectRequestDto>(ctx);
            var best = u!.Resumes.Where(r => !r.IsHidden && !r.IsArchivedOnHh)
                .Select(r => (r, score: Overlap(Words(r.Title).Concat(r.Keywords.SelectMany(Words)), req.VacancyTitle)))
                .Where(x => x.score > 0).OrderByDescending(x => x.score).FirstOrDefault();
            return new ResumeSelectResponseDto(best.r?.Id ?? 0,
                best.r is null ? null : $"совпадений с названием вакансии: {best.score}", req.VacancyTitle.Length);
        });
    }

    private static async Task<string> ReadBodyAsync(HttpContext ctx)
    {
        using var reader = new StreamReader(ctx.Request.Body);
        return await reader.ReadToEndAsync();
    }

    private static User Authenticate(BackendState db, HttpContext ctx)
    {
        var header = ctx.Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ") || !db.AccessTokens.TryGetValue(header["Bearer ".Length..], out var token))
            throw new ApiError(401, "unauthorized", "sign-in required");
        if (token.Expires <= DateTimeOffset.UtcNow) throw new ApiError(401, "token_expired", "access token expired");
        return token.User;
    }

    private static TokenResponseDto IssueTokens(BackendState db, User user)
    {
        string Token() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        var access = Token();
        var refresh = Token();
        db.AccessTokens[access] = (user, DateTimeOffset.UtcNow.AddSeconds(db.TokenLifetimeSeconds));
        db.RefreshTokens[refresh] = user;
        return new TokenResponseDto(access, refresh, Token(), db.TokenLifetimeSeconds, new UserDto(user.Email, user.FullName));
    }

    private static int IntentsToday(BackendState db, long strategyId) =>
        db.Intents.Values.Count(i => i.StrategyId == strategyId && i.IssuedAt.UtcDateTime.Date == DateTime.UtcNow.Date);

    private static VacancyDecisionDto Skip(VacancyMetaInDto v, string reason) => new(v.VacancyId, "skip", null, reason);

    private static long RouteId(HttpContext ctx) => long.Parse((string)ctx.Request.RouteValues["id"]!);

    private static BackendState.Resume FindResume(User u, HttpContext ctx) =>
        u.Resumes.FirstOrDefault(r => r.Id == RouteId(ctx)) ?? throw NotFound();

    private static BackendState.Strategy FindStrategy(User u, HttpContext ctx) =>
        u.Strategies.FirstOrDefault(s => s.Id == RouteId(ctx)) ?? throw NotFound();

    private static BackendState.Strategy Touch(BackendState.Strategy s, Action<BackendState.Strategy> change)
    {
        change(s);
        s.UpdatedAt = DateTimeOffset.UtcNow;
        return s;
    }

    private static IEnumerable<string> Words(string? text) =>
        (text ?? "").ToLowerInvariant().Split([' ', ',', '.', '-', '/', '(', ')'], StringSplitOptions.RemoveEmptyEntries).Where(w => w.Length > 1);

    private static int Overlap(IEnumerable<string> words, string text)
    {
        var target = Words(text).ToHashSet();
        return words.Distinct().Count(target.Contains);
    }

    private static string ResumeMarkdown(BackendState.Resume r) =>
        $"# {r.Title}\n\n{string.Join(", ", r.Keywords)}\n\n{r.Summary ?? r.FullText ?? ""}".TrimEnd();

    private static ResumeDto ToDto(BackendState.Resume r) => new(r.Id, r.HhUrl, r.HhResumeId, r.Name ?? r.Title, r.Title,
        r.Keywords, r.Summary!, null!, r.IsArchivedOnHh, r.IsHidden, !r.IsHidden && !r.IsArchivedOnHh, r.UpdatedAt, r.CreatedAt, r.UpdatedAt);

    private static StrategyDto ToDto(BackendState.Strategy s) => new(s.Id, s.Name, s.IsEnabled, s.StartMode, s.SeedCompletedAt,
        s.Intensity, s.DailyLimit, s.LetterMode, s.StaticLetter, s.RelevanceMode, s.AiResumeSelect, s.FallbackResumeId,
        s.PaidUntil is { } until && until <= DateTimeOffset.UtcNow ? "paused_subscription_expired" : null, s.PaidUntil, false,
        s.Sources.Select((x, i) => new SearchSourceDto(x.Id, x.Url, x.ResumeId, i)).ToList(), s.CreatedAt, s.UpdatedAt);

    private static StrategyOrderDto ToDto(BackendState.StrategyOrder o) => new(o.Id, 0, o.StrategyId, o.PeriodDays,
        o.BaseKopecks, o.OptionsKopecks, o.DiscountKopecks, o.TotalKopecks, null, o.Status, o.PaymentId, o.CreatedAt, null, null);
}
