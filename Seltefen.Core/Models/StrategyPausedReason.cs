/*
 * Why a strategy paused itself. None means no automatic pause, and the others cover resume access,
 * the hh.ru daily limit and an expired subscription.
 */
namespace Seltefen.Core.Models;

/// <summary>Причина авто-паузы стратегии (1:1 с колонкой <c>company_strategies.paused_reason</c>).</summary>
public enum StrategyPausedReason
{
    None,
    /// <summary>Резюме недоступно.</summary>
    ResumeUnavailable,
    /// <summary>Суточный лимит откликов hh.ru исчерпан.</summary>
    HhLimitReached,
    /// <summary>Подписка на платный тариф истекла.</summary>
    SubscriptionExpired,
}
