/*
 * Turns a kopeck amount into rouble text in ru-RU format with a rouble sign.
 */
using System.Globalization;

namespace Seltefen.Core.Models;

public static class MoneyFormatter
{
    public static string FormatRub(int kopecks)
    {
        var rub = kopecks / 100m;
        // Whole amounts drop decimals, so 50000 gives "500 ₽" and 12345 gives "123,45 ₽".
        return kopecks % 100 == 0
            ? rub.ToString("N0", CultureInfo.GetCultureInfo("ru-RU")) + " ₽"
            : rub.ToString("N2", CultureInfo.GetCultureInfo("ru-RU")) + " ₽";
    }
}
