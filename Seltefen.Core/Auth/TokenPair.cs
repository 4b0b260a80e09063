/*
 * Holds one issued token set; access counts as expired 30 seconds early, so 3600 seconds gives
 * IssuedAt plus 3570 seconds.
 */
using System;

namespace Seltefen.Core.Auth;

public sealed record TokenPair(
    string AccessToken,
    string RefreshToken,
    string SessionSecret,
    int ExpiresInSeconds,
    DateTimeOffset IssuedAt)
{
    /// <summary>С запасом в 30 секунд — считаем токен истекшим чуть раньше срока на сервере.</summary>
    public bool IsAccessExpired(DateTimeOffset now) => now >= IssuedAt.AddSeconds(ExpiresInSeconds - 30);
}
