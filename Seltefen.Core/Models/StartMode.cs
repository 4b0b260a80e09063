/*
 * Sets first-run handling. OnlyNew is the case where SeedCompleteStrategyAsync marks the last 24
 * hours as SkippedLetter before applying.
 */
namespace Seltefen.Core.Models;

/// <summary>
/// Режим старта стратегии (1:1 с полем <c>company_strategies.start_mode</c>):
/// - <c>ApplyAllNow</c> — ничего не помечать, отправить всё в выдаче.
/// - <c>OnlyNew</c> — на первом запуске отметить всё увиденное за 24 ч как SkippedLetter,
///   отправить только новое; последующие запуски ничего не помечают.
/// </summary>
public enum StartMode
{
    ApplyAllNow,
    OnlyNew
}
