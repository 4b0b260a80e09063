/*
 * Holds client settings with built-in defaults. FromEnvironment builds an instance in which each
 * of three environment variables, when set, replaces the matching default, while ClientVersion
 * always keeps its default.
 */
namespace Seltefen.App.Services;

/// <summary>
/// Настройки клиента: дефолты, которые можно переопределить переменными окружения.
/// </summary>
public sealed class AppSettings
{
    public string ApiBaseUrl { get; init; } = "http://203.0.113.10";
    public string GoogleClientId { get; init; } = "GOOGLE_CLIENT_ID_PLACEHOLDER";
    public string YandexClientId { get; init; } = "YANDEX_CLIENT_ID_PLACEHOLDER";
    public string ClientVersion { get; init; } = "0.1.0";

    public static AppSettings FromEnvironment() => new()
    {
        ApiBaseUrl = Environment.GetEnvironmentVariable("SELTEFEN_API_URL") ?? new AppSettings().ApiBaseUrl,
        GoogleClientId = Environment.GetEnvironmentVariable("SELTEFEN_GOOGLE_CLIENT_ID") ?? new AppSettings().GoogleClientId,
        YandexClientId = Environment.GetEnvironmentVariable("SELTEFEN_YANDEX_CLIENT_ID") ?? new AppSettings().YandexClientId,
    };
}
