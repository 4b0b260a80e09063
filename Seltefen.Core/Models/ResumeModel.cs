/*
 * Holds one resume fetched from hh.ru with its text fields and visibility flags, and derives a
 * display status from those flags.
 */
using System;
using System.Collections.Generic;

namespace Seltefen.Core.Models;

/// <summary>
/// Archived takes priority over hidden, so a resume with both flags set shows the archive label.
/// </summary>
public sealed record ResumeModel(
    long Id,
    string HhUrl,
    string HhResumeId,
    string Name,
    string? Title,
    IReadOnlyList<string> Keywords,
    string? Summary,
    string? StaticLetter,
    bool IsArchivedOnHh,
    bool IsHidden,
    bool IsActive,
    DateTimeOffset FetchedAt,
    DateTimeOffset CreatedAt,
    DateTimeOffset UpdatedAt)
{
    /// <summary>
    /// Человеко-читаемый статус резюме.
    /// </summary>
    public string StatusLabel => IsArchivedOnHh
        ? "В архиве на hh.ru"
        : IsHidden
            ? "Скрыто"
            : "Активно";
}
