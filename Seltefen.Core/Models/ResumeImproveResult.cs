/*
 * Carries the original and improved resume text, with tokens used, credits left and the
 * generation's id.
 */
namespace Seltefen.Core.Models;

public sealed record ResumeImproveResult(
    string OriginalMd,
    string ImprovedMd,
    int TokensUsed,
    int CreditsRemaining,
    long GenerationId);
