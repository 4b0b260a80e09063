/*
 * Converts the strategy setting enums (start mode, intensity, cover letter mode, relevance mode)
 * to and from lowercase snake_case wire strings, and gives Russian display labels. Each
 * ToWireString and its matching Parse method are exact inverses, so a value written and then
 * parsed comes back unchanged, and a new enum member needs a case in both. The wire methods throw
 * on anything unmapped, while the labels fall back to the enum name.
 */
namespace Seltefen.Core.Models;

public static class StrategyEnumExtensions
{
    /// <summary>
    /// Throws ArgumentOutOfRangeException for any value outside the named members, such as an
    /// integer cast to StartMode, instead of writing an unknown string.
    /// </summary>
    public static string ToWireString(this StartMode m) => m switch
    {
        StartMode.ApplyAllNow => "apply_all_now",
        StartMode.OnlyNew => "only_new",
        _ => throw new System.ArgumentOutOfRangeException(nameof(m)),
    };

    /// <summary>
    /// Matching is exact and case-sensitive: "Only_New" or " only_new" throws ArgumentException,
    /// and null also reaches the discard arm and throws.
    /// </summary>
    public static StartMode ParseStartMode(string s) => s switch
    {
        "apply_all_now" => StartMode.ApplyAllNow,
        "only_new" => StartMode.OnlyNew,
        _ => throw new System.ArgumentException($"Unknown start_mode: {s}"),
    };

    public static string ToWireString(this IntensityMode m) => m switch
    {
        IntensityMode.Calm => "calm",
        IntensityMode.Moderate => "moderate",
        IntensityMode.Aggressive => "aggressive",
        IntensityMode.Ultra => "ultra",
        _ => throw new System.ArgumentOutOfRangeException(nameof(m)),
    };

    /// <summary>
    /// Round trip: IntensityMode.Ultra writes "ultra", and "ultra" parses back to Ultra, so both
    /// switches must keep the same set of strings.
    /// </summary>
    public static IntensityMode ParseIntensity(string s) => s switch
    {
        "calm" => IntensityMode.Calm,
        "moderate" => IntensityMode.Moderate,
        "aggressive" => IntensityMode.Aggressive,
        "ultra" => IntensityMode.Ultra,
        _ => throw new System.ArgumentException($"Unknown intensity: {s}"),
    };

    public static string ToWireString(this LetterMode m) => m switch
    {
        LetterMode.None => "none",
        LetterMode.Static => "static",
        LetterMode.Llm => "llm",
        _ => throw new System.ArgumentOutOfRangeException(nameof(m)),
    };

    public static LetterMode ParseLetterMode(string s) => s switch
    {
        "none" => LetterMode.None,
        "static" => LetterMode.Static,
        "llm" => LetterMode.Llm,
        _ => throw new System.ArgumentException($"Unknown letter_mode: {s}"),
    };

    public static string ToWireString(this RelevanceMode m) => m switch
    {
        RelevanceMode.None => "none",
        RelevanceMode.Title => "title",
        RelevanceMode.TitleAndText => "title_and_text",
        _ => throw new System.ArgumentOutOfRangeException(nameof(m)),
    };

    /// <summary>
    /// "none" is also a LetterMode wire string, so the caller has to choose the parser by field,
    /// not by the text alone.
    /// </summary>
    public static RelevanceMode ParseRelevanceMode(string s) => s switch
    {
        "none" => RelevanceMode.None,
        "title" => RelevanceMode.Title,
        "title_and_text" => RelevanceMode.TitleAndText,
        _ => throw new System.ArgumentException($"Unknown relevance_mode: {s}"),
    };

    // Русские подписи для UI. Wire-строки выше остаются латиницей — слой ввода/вывода отделён.
    public static string ToRu(this IntensityMode m) => m switch
    {
        IntensityMode.Calm => "Спокойная",
        IntensityMode.Moderate => "Умеренная",
        IntensityMode.Aggressive => "Активная",
        IntensityMode.Ultra => "Максимальная",
        _ => m.ToString(),
    };

    /// <summary>
    /// Unlike the wire methods, the labels never throw: a value with no case falls back to its
    /// ToString name.
    /// </summary>
    public static string ToRu(this LetterMode m) => m switch
    {
        LetterMode.None => "Без сопроводительного",
        LetterMode.Static => "Статичное (свой текст)",
        LetterMode.Llm => "ИИ-генерация на каждую вакансию",
        _ => m.ToString(),
    };

    public static string ToRu(this RelevanceMode m) => m switch
    {
        RelevanceMode.None => "Без ИИ-проверки",
        RelevanceMode.Title => "Только по заголовку",
        RelevanceMode.TitleAndText => "Заголовок + текст вакансии",
        _ => m.ToString(),
    };

    public static string ToRu(this StartMode m) => m switch
    {
        StartMode.ApplyAllNow => "Откликаться на всё подряд из выдачи",
        StartMode.OnlyNew => "Только на новые вакансии",
        _ => m.ToString(),
    };
}
