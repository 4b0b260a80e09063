/*
 * Result of one response attempt. Unlike ApplyStatus, it adds CaptchaRequired and lacks the
 * irrelevant and duplicate-employer skips.
 */
namespace Seltefen.Core.Hh;

/// <summary>
/// Результат попытки отклика на вакансию.
/// </summary>
public enum ResponseOutcome
{
    Applied,
    AlreadyApplied,
    SkippedTest,
    SkippedLetter,
    SkippedRedirect,
    HhLimit,
    CaptchaRequired,
    Error,
}
