/*
 * Defines immutable records that System.Text.Json maps to and from the API's snake_case JSON: a
 * license check request carrying machine identity and client version, subscription limits, and
 * paged history responses listing individual items. Each positional property's JsonPropertyName
 * fixes its wire name, so renaming a C# parameter leaves the JSON contract unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Seltefen.Api.Dto;

internal sealed record SubscriptionLimitsDto(
    [property: JsonPropertyName("max_strategies")]  int MaxStrategies,
    [property: JsonPropertyName("daily_limit")]      int DailyLimit,
    [property: JsonPropertyName("intensities")]      List<string> Intensities,
    [property: JsonPropertyName("letter_modes")]     List<string> LetterModes,
    [property: JsonPropertyName("ai_features")]      List<string> AiFeatures);

internal sealed record LicenseCheckRequest(
    [property: JsonPropertyName("hwid")]           string Hwid,
    [property: JsonPropertyName("machine_name")]   string MachineName,
    [property: JsonPropertyName("os_version")]     string OsVersion,
    [property: JsonPropertyName("client_version")] string ClientVersion);

/// <summary>
/// ResumeId is nullable so a null resume_id deserializes without error, while AppliedAt is a
/// DateTimeOffset and keeps the timestamp's offset.
/// </summary>
internal sealed record HistoryItemDto(
    [property: JsonPropertyName("id")]           long     Id,
    [property: JsonPropertyName("vacancy_id")]   string   VacancyId,
    [property: JsonPropertyName("title")]        string   Title,
    [property: JsonPropertyName("employer")]     string   Employer,
    [property: JsonPropertyName("url")]          string   Url,
    [property: JsonPropertyName("status")]       string   Status,
    [property: JsonPropertyName("resume_id")]    long?    ResumeId,
    [property: JsonPropertyName("letter_used")]  bool     LetterUsed,
    [property: JsonPropertyName("applied_at")]   DateTimeOffset AppliedAt,
    [property: JsonPropertyName("note")]         string   Note);

/// <summary>
/// NextOffset is nullable, so a response can carry no next offset alongside its items and total.
/// </summary>
internal sealed record HistoryResponse(
    [property: JsonPropertyName("items")]       List<HistoryItemDto> Items,
    [property: JsonPropertyName("total")]       int                  Total,
    [property: JsonPropertyName("next_offset")] int?                 NextOffset);
