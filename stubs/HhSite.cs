// hh.ru stand-in: the pages the Core code reads, with hh.ru's data-qa markup (login,
// /applicant/resumes, /resume/{id}, search results, vacancy pages with the response dialog),
// served over HTTPS on loopback; the browser wrapper sends hh.ru here. Each response is recorded.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Kind = Seltefen.Stubs.HhState.VacancyKind;

namespace Seltefen.Stubs;

internal static class HhSite
{
    private const string Cookie = "hhtoken";

    /// <summary>A throwaway self-signed certificate for hh.ru; the wrapper's browser ignores its errors.</summary>
    public static X509Certificate2 Certificate()
    {
        // Unlike hh.ru's certificate, which chains to a public authority, this one is generated
        // anew on each call, valid from a day back for a year, and covers only the hh.ru name and
        // the IPv4 loopback address.
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=hh.ru", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        san.AddDnsName("hh.ru");
        san.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(san.Build());
        using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
    }

    public static void Map(WebApplication app, HhState hh)
    {
        bool SignedIn(HttpContext ctx) => ctx.Request.Cookies[Cookie] is { } t && t.Split('.') is [var id, var mac] && mac == Sign(id);
        IResult ToLogin(HttpContext ctx) => Results.Redirect("/account/login?backurl=" + Uri.EscapeDataString(ctx.Request.Path));

        // The page polls /account/login/approved every half second and submits the form by itself,
        // once, as soon as ApproveLogins is set; hh.ru's login page waits for the user and has no
        // such hook.
        app.MapGet("/account/login", () => Page("Вход", """
                <form method="post" action="/account/login">
                  <input name="login" placeholder="Email или телефон"> <input name="password" type="password">
                  <button type="submit" data-qa="account-login-submit">Войти</button>
                </form>
                <script>
                  let sent = false;
                  setInterval(async () => {
                    if ((await (await fetch('/account/login/approved')).text()) === 'yes' && !sent) { sent = true; document.forms[0].submit(); }
                  }, 500);
                </script>
                """));
        app.MapGet("/account/login/approved", () => hh.ApproveLogins ? "yes" : "no");
        // Any login and password are accepted, since the form fields are never read; hh.ru checks
        // the credentials before it sets a session cookie.
        app.MapPost("/account/login", (HttpContext ctx) =>
        {
            lock (hh.Gate) hh.Logins++;
            var id = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            ctx.Response.Cookies.Append(Cookie, id + "." + Sign(id), new CookieOptions { Expires = DateTimeOffset.UtcNow.AddDays(30), Secure = true, HttpOnly = true });
            return Results.Redirect("/applicant/resumes");
        });

        app.MapGet("/applicant/resumes", (HttpContext ctx) => !SignedIn(ctx) ? ToLogin(ctx) : Page("Мои резюме", string.Concat(
            hh.Resumes.Select(r => $"""<div class="resume-card"><a data-qa="resume-title-link" href="/resume/{r.Id}?hhtmFrom=resume_list">{Enc(r.Title)}</a></div>"""))));

        app.MapGet("/resume/{id}", (HttpContext ctx, string id) =>
        {
            if (!SignedIn(ctx)) return ToLogin(ctx);
            if (hh.Resumes.FirstOrDefault(r => r.Id == id) is not { } r) return Results.NotFound();
            return Page(r.Title, $"""
                <main>
                  <h2 data-qa="resume-block-title-position">{Enc(r.Title)}</h2>
                  <div>{string.Concat(r.Keywords.Select(k => $"""<span data-qa="bloko-tag__text">{Enc(k)}</span> """))}</div>
                  <p>{Enc(r.Experience)}</p>
                  {(r.Skills is null ? "" : $"""<div data-qa="resume-block-skills-content">{Enc(r.Skills)}</div>""")}
                </main>
                """);
        });

        app.MapGet("/search/vacancy", (HttpContext ctx) =>
        {
            // Only titles are matched, each query word as a case-insensitive substring, and all
            // hits come on one page; hh.ru also searches vacancy text and splits results into
            // pages.
            var words = ctx.Request.Query["text"].ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var found = hh.Vacancies.Where(v => words.All(w => v.Title.Contains(w, StringComparison.OrdinalIgnoreCase)));
            return Page("Поиск вакансий", string.Concat(found.Select(v => $"""
                <div data-qa="vacancy-serp__vacancy">
                  <a data-qa="serp-item__title" href="https://hh.ru/vacancy/{v.Id}?from=serp">{Enc(v.Title)}</a>
                  <span data-qa="vacancy-serp__vacancy-employer">{Enc(v.Employer)}</span>
                </div>
                """)));
        });

        app.MapGet("/vacancy/{id}", (HttpContext ctx, string id) =>
        {
            if (!SignedIn(ctx)) return ToLogin(ctx);
            if (hh.Vacancies.FirstOrDefault(v => v.Id == id) is not { } v) return Results.NotFound();
            if (v.Kind == Kind.Captcha)
                return Page("Проверка", """<div data-qa="captcha-container">Подтвердите, что вы не робот</div>""");
            bool responded, limit;
            lock (hh.Gate)
            {
                responded = hh.Responses.Any(r => r.VacancyId == id);
                limit = hh.ResponsesToday() >= hh.DailyLimit;
            }
            var header = $"""<h1>{Enc(v.Title)}</h1><p>{Enc(v.Employer)}</p>""";
            if (responded) return Page(v.Title, header + """<div class="vacancy-response-badge">Вы откликались</div>""");
            var external = $"https://127.0.0.1:{ctx.Connection.LocalPort}/external/{v.Id}";
            // Clicking the button opens the dialog that fits the vacancy, as hh.ru does.
            var dialog = limit
                ? """<div role="dialog"><p>Вы исчерпали лимит откликов на сегодня. Попробуйте завтра.</p></div>"""
                : v.Kind == Kind.TestRequired
                ? """<div role="dialog"><h2 data-qa="title-description">Для отклика нужно пройти тест работодателя</h2></div>"""
                : """
                  <div role="dialog"><h2>Отклик на вакансию</h2>
                    <button onclick="document.getElementById('letter').style.display='block'">Добавить сопроводительное</button>
                    <textarea id="letter" style="display:none" data-qa="vacancy-response-popup-form-letter-input"></textarea>
                    <button data-qa="vacancy-response-submit-popup" onclick="send()">Откликнуться</button>
                    <p id="dialog-description"></p>
                  </div>
                  """;
            return Page(v.Title, header + $$"""
                <button data-qa="vacancy-response-link-top" onclick="respond()" {{(v.Kind == Kind.Archived ? "disabled" : "")}}>Откликнуться</button>
                <div id="dialog-host"></div>
                <script>
                  function respond() {
                    if ({{(v.Kind == Kind.ExternalRedirect ? "true" : "false")}}) { location.href = '{{external}}'; return; }
                    document.getElementById('dialog-host').innerHTML = {{System.Text.Json.JsonSerializer.Serialize(dialog)}};
                  }
                  async function send() {
                    const r = await fetch('/applicant/vacancy_response', { method: 'POST', headers: { 'Content-Type': 'application/json' },
                      body: JSON.stringify({ vacancyId: '{{v.Id}}', letter: document.getElementById('letter').value }) });
                    document.getElementById('dialog-description').textContent = await r.text();
                  }
                </script>
                """);
        });

        app.MapPost("/applicant/vacancy_response", async (HttpContext ctx) =>
        {
            if (!SignedIn(ctx)) return Results.Unauthorized();
            var body = await ctx.Request.ReadFromJsonAsync<System.Text.Json.JsonElement>();
            var id = body.GetProperty("vacancyId").GetString()!;
            var letter = body.GetProperty("letter").GetString();
            lock (hh.Gate)
            {
                if (hh.Vacancies.FirstOrDefault(v => v.Id == id) is not { } v) return Results.NotFound();
                if (hh.ResponsesToday() >= hh.DailyLimit)
                    return Results.Text("Вы исчерпали лимит откликов на сегодня", statusCode: 429);
                if (v.Kind == Kind.LetterRequired && string.IsNullOrWhiteSpace(letter))
                    return Results.Text("Для этой вакансии обязательно сопроводительное письмо", statusCode: 400);
                hh.Responses.Add(new HhState.HhResponse(id, string.IsNullOrWhiteSpace(letter) ? null : letter, DateTimeOffset.UtcNow));
            }
            return Results.Text("Отклик отправлен");
        });

        app.MapGet("/external/{id}", () => Page("Сайт работодателя", "<p>Анкета кандидата на сайте работодателя.</p>"));
    }

    /// <summary>Signs the session cookie, so a sign-in stays valid for every stand-in this process starts.</summary>
    private static readonly byte[] CookieKey = RandomNumberGenerator.GetBytes(32);

    private static string Sign(string id) => Convert.ToHexString(HMACSHA256.HashData(CookieKey, System.Text.Encoding.UTF8.GetBytes(id)));

    private static string Enc(string s) => WebUtility.HtmlEncode(s);

    private static IResult Page(string title, string body) => Results.Content(
        $"<!DOCTYPE html><html lang=\"ru\"><head><meta charset=\"utf-8\"><title>{Enc(title)} | hh.ru</title></head><body>{body}</body></html>",
        "text/html; charset=utf-8");
}
