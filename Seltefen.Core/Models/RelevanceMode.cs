namespace Seltefen.Core.Models;

/// <summary>Режим фильтра релевантности (только в тарифе «Профи»).</summary>
public enum RelevanceMode
{
    /// <summary>Фильтр выключен — отправляем без проверки.</summary>
    None = 0,
    /// <summary>Проверка по названию вакансии.</summary>
    Title = 1,
    /// <summary>Проверка по названию и тексту вакансии.</summary>
    TitleAndText = 2,
}
