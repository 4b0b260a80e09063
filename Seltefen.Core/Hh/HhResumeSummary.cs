/*
 * One résumé link found on hh.ru's /applicant/resumes page.
 */
namespace Seltefen.Core.Hh;

public sealed record HhResumeSummary(string HhResumeId, string HhUrl, string Title);
