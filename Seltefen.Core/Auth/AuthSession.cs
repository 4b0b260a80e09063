/*
 * The signed-in user as the backend knows them, with the token set the session runs on. A refresh
 * replaces the tokens and so the session.
 */
namespace Seltefen.Core.Auth;

public sealed record AuthSession(string Email, string? FullName, TokenPair Tokens);
