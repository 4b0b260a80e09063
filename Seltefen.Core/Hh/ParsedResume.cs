/*
 * The parts of an hh.ru résumé page that ParseResumeAsync reads.
 */
namespace Seltefen.Core.Hh;

public sealed record ParsedResume(
    string HhUrl,
    string HhResumeId,
    string Title,
    IReadOnlyList<string> Keywords,
    string FullText,
    string? SkillsBlock);
