/*
 * Pairs a remaining daily-limit count with an ordered list of vacancy decisions.
 */
using System.Collections.Generic;

namespace Seltefen.Core.Models;

public sealed record CheckBatchResult(
    int DailyLimitRemaining,
    IReadOnlyList<VacancyDecisionModel> Actions);
