/*
 * What the loopback flow hands back: the provider's authorization code with the redirect URI it
 * was issued for, both needed by the code exchange.
 */
namespace Seltefen.Core.Auth;

public sealed record OauthAuthorizationCode(OauthProvider Provider, string Code, string RedirectUri);
