/*
 * Keeps only the refresh token across runs. A load can yield null, in which case there is nothing
 * to restore a session from.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Seltefen.Core.Auth;

/// <summary>
/// Хранение refresh-токена между запусками. Access-токен и session_secret держим только в памяти процесса.
/// </summary>
public interface ITokenStorage
{
    Task<string?> LoadRefreshTokenAsync(CancellationToken ct = default);
    Task SaveRefreshTokenAsync(string refreshToken, CancellationToken ct = default);
    Task ClearAsync(CancellationToken ct = default);
}
