// Sign-in stand-in for Google and Yandex OAuth: their authorize pages, at the real paths, send the
// browser straight back to the redirect URI with a fresh code. The backend stand-in's exchange
// accepts only the codes issued here.
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Seltefen.Stubs;

internal static class SignInPages
{
    public static void Map(WebApplication app, BackendState db)
    {
        // accounts.google.com/o/oauth2/v2/auth and oauth.yandex.ru/authorize
        app.MapGet("/o/oauth2/v2/auth", (HttpContext ctx) => Authorize(ctx, db, "google", "google.user@example.com", "Иван Петров"));
        app.MapGet("/authorize", (HttpContext ctx) => Authorize(ctx, db, "yandex", "yandex.user@example.com", "Мария Смирнова"));
    }

    private static IResult Authorize(HttpContext ctx, BackendState db, string provider, string email, string name)
    {
        var redirectUri = ctx.Request.Query["redirect_uri"].ToString();
        if (ctx.Request.Query["response_type"] != "code" || string.IsNullOrEmpty(ctx.Request.Query["client_id"]) ||
            !Uri.TryCreate(redirectUri, UriKind.Absolute, out _))
            return Results.BadRequest("invalid_request");
        var code = Convert.ToHexString(RandomNumberGenerator.GetBytes(12)).ToLowerInvariant();
        lock (db.Gate) db.IssuedCodes[code] = (provider, redirectUri, email, name);
        return Results.Redirect($"{redirectUri}{(redirectUri.Contains('?') ? '&' : '?')}code={code}");
    }
}
