using System.Text.Json.Serialization;

namespace Seltefen.Api.Dto;

/// <summary>
/// Body for POST /api/auth/oauth/{provider}: the code and the redirect URI it was issued for.
/// </summary>
internal sealed record OauthLoginRequestDto(
    [property: JsonPropertyName("code")]         string Code,
    [property: JsonPropertyName("redirect_uri")] string RedirectUri);

/// <summary>
/// Body for POST /api/auth/refresh and POST /api/auth/logout.
/// </summary>
internal sealed record RefreshRequestDto(
    [property: JsonPropertyName("refresh_token")] string RefreshToken);

internal sealed record UserDto(
    [property: JsonPropertyName("email")]     string Email,
    [property: JsonPropertyName("full_name")] string? FullName);

/// <summary>
/// Answer to sign-in and refresh: a new token set with the user it belongs to.
/// </summary>
internal sealed record TokenResponseDto(
    [property: JsonPropertyName("access_token")]   string AccessToken,
    [property: JsonPropertyName("refresh_token")]  string RefreshToken,
    [property: JsonPropertyName("session_secret")] string SessionSecret,
    [property: JsonPropertyName("expires_in")]     int ExpiresIn,
    [property: JsonPropertyName("user")]           UserDto User);

/// <summary>
/// Body of every error reply: a machine-readable code and a message.
/// </summary>
internal sealed record ErrorResponseDto(
    [property: JsonPropertyName("error")]   string Error,
    [property: JsonPropertyName("message")] string Message);
