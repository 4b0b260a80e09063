/*
 * Records exchanged as JSON: a stored resume, the result of a relevance check, a request to pick a
 * resume for a vacancy with its reply, and a list of resumes. Each record takes its values through
 * a positional constructor and then declares each property again with a JsonPropertyName
 * attribute. This keeps snake_case names in the JSON while C# code uses PascalCase names. The
 * records hold data only and contain no logic.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Seltefen.Api.Dto;

internal sealed record ResumeDto(
    long   Id,
    string HhUrl,
    string HhResumeId,
    string Name,
    string Title,
    List<string> Keywords,
    string Summary,
    string StaticLetter,
    bool   IsArchivedOnHh,
    bool   IsHidden,
    bool   IsActive,
    DateTimeOffset FetchedAt,
    DateTimeOffset CreatedAt,
    DateTimeOffset UpdatedAt)
{
    /// <summary>
    /// Declaring a property with the same name as a positional parameter replaces the one the
    /// compiler would generate, which is what allows the attribute to be placed on it; the
    /// initializer copies the constructor argument in.
    /// </summary>
    [JsonPropertyName("id")]               public long   Id             { get; init; } = Id;
    [JsonPropertyName("hh_url")]           public string HhUrl          { get; init; } = HhUrl;
    [JsonPropertyName("hh_resume_id")]     public string HhResumeId     { get; init; } = HhResumeId;
    [JsonPropertyName("name")]             public string Name           { get; init; } = Name;
    [JsonPropertyName("title")]            public string Title          { get; init; } = Title;
    /// <summary>
    /// Init only stops the list from being replaced after construction; callers holding the record
    /// can still add or remove keywords in place.
    /// </summary>
    [JsonPropertyName("keywords")]         public List<string> Keywords { get; init; } = Keywords;
    [JsonPropertyName("summary")]          public string Summary        { get; init; } = Summary;
    [JsonPropertyName("static_letter")]    public string StaticLetter   { get; init; } = StaticLetter;
    [JsonPropertyName("is_archived_on_hh")]public bool   IsArchivedOnHh { get; init; } = IsArchivedOnHh;
    [JsonPropertyName("is_hidden")]        public bool   IsHidden       { get; init; } = IsHidden;
    [JsonPropertyName("is_active")]        public bool   IsActive       { get; init; } = IsActive;
    [JsonPropertyName("fetched_at")]       public DateTimeOffset FetchedAt { get; init; } = FetchedAt;
    [JsonPropertyName("created_at")]       public DateTimeOffset CreatedAt { get; init; } = CreatedAt;
    [JsonPropertyName("updated_at")]       public DateTimeOffset UpdatedAt { get; init; } = UpdatedAt;
}

internal sealed record RelevanceCheckResponseDto(
    bool   Relevant,
    double Confidence,
    int    TokensUsed)
{
    [JsonPropertyName("relevant")]    public bool   Relevant   { get; init; } = Relevant;
    /// <summary>
    /// Nothing here limits Confidence to a range; whatever number the JSON carries is kept as is.
    /// </summary>
    [JsonPropertyName("confidence")]  public double Confidence { get; init; } = Confidence;
    [JsonPropertyName("tokens_used")] public int    TokensUsed { get; init; } = TokensUsed;
}

internal sealed record ResumeSelectRequestDto(
    long   StrategyId,
    string VacancyTitle,
    string VacancyEmployer)
{
    [JsonPropertyName("strategy_id")]      public long   StrategyId      { get; init; } = StrategyId;
    [JsonPropertyName("vacancy_title")]    public string VacancyTitle    { get; init; } = VacancyTitle;
    [JsonPropertyName("vacancy_employer")] public string VacancyEmployer { get; init; } = VacancyEmployer;
}

internal sealed record ResumeSelectResponseDto(
    long   ResumeId,
    string? Rationale,
    int    TokensUsed)
{
    [JsonPropertyName("resume_id")]   public long    ResumeId   { get; init; } = ResumeId;
    /// <summary>
    /// Rationale is the only string in this file declared nullable, so it can be absent without a
    /// nullable warning.
    /// </summary>
    [JsonPropertyName("rationale")]   public string? Rationale  { get; init; } = Rationale;
    [JsonPropertyName("tokens_used")] public int     TokensUsed { get; init; } = TokensUsed;
}

internal sealed record ResumeListResponse(List<ResumeDto> Items)
{
    /// <summary>
    /// The list sits under an items key instead of being sent as a bare JSON array.
    /// </summary>
    [JsonPropertyName("items")] public List<ResumeDto> Items { get; init; } = Items;
}
