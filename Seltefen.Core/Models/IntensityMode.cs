/*
 * Four pacing presets, listed from Calm up to Ultra.
 */
namespace Seltefen.Core.Models;

/// <summary>
/// Пресеты ритма откликов: темп отправки и паузы между откликами.
/// </summary>
public enum IntensityMode
{
    Calm,
    Moderate,
    Aggressive,
    Ultra
}
