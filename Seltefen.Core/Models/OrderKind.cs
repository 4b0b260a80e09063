/*
 * Picks which order type a shared checkout endpoint handles.
 */
namespace Seltefen.Core.Models;

/// <summary>Тип заказа для общих эндпоинтов <c>checkout/{kind}/{id}</c>.</summary>
public enum OrderKind
{
    Strategy,
    AiPack,
}
