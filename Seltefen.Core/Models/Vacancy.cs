/*
 * Records hold a vacancy's card details and the action chosen for it, optionally with a resume and
 * a reason.
 */
namespace Seltefen.Core.Models;

public sealed record VacancyCardSummary(
    string VacancyId,
    string Url,
    string Title,
    string Employer);

public sealed record VacancyDecisionModel(
    string VacancyId,
    VacancyAction Action,
    long? ResumeId,
    string? Reason);
