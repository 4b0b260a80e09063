/*
 * Names the two sign-in providers and the platform hook that obtains an authorization code, which
 * OauthLoginAsync then exchanges.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Seltefen.Core.Auth;

public enum OauthProvider
{
    Google,
    Yandex,
}

public interface IOauthLoopbackFlow
{
    /// <summary>Платформа реализует вход через системный браузер и loopback-слушатель.</summary>
    Task<OauthAuthorizationCode> AuthorizeAsync(OauthProvider provider, CancellationToken ct = default);
}
