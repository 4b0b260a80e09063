namespace Seltefen.Core.Models;

/// <summary>
/// Режим сопроводительного письма в стратегии.
/// </summary>
public enum LetterMode
{
    /// <summary>Ничего не пишем — простой режим без сопроводительного.</summary>
    None = 0,

    /// <summary>Статичный текст из поля <see cref="StrategyModel.StaticLetter"/>.</summary>
    Static = 1,

    /// <summary>Генерация LLM по текущей вакансии.</summary>
    Llm = 2,
}
