using Seltefen.Core.Models;

namespace Seltefen.App.ViewModels;

/// <summary>Цена подписки на один период.</summary>
public sealed record PeriodPriceVm(int Days, int TotalKopecks, int DiscountPercent)
{
    public string PriceText => MoneyFormatter.FormatRub(TotalKopecks);

    /// <summary>
    /// Known periods get a full label; any other length falls back to an abbreviated form, e.g. 90
    /// gives "90 дн.".
    /// </summary>
    public string DaysText => Days switch
    {
        7 => "7 дней",
        14 => "14 дней",
        30 => "30 дней",
        _ => $"{Days} дн.",
    };

    /// <summary>Бейдж скидки: показывается только когда цена снижена (> 0%).</summary>
    public string? DiscountText => DiscountPercent > 0 ? $"−{DiscountPercent}%" : null;
}
