using System.Windows;
using Seltefen.Core.Api;

namespace Seltefen.App.Services;

/// <summary>
/// UI-level dialogs. Confirm and Info are synchronous and return when the user closes the dialog.
/// </summary>
public interface IDialogService
{
    /// <summary>
    /// Create-strategy dialog. Returns whether a strategy was saved.
    /// </summary>
    Task<bool> ShowCreateStrategyAsync();

    /// <summary>Two-button confirm dialog. Returns true for OK.</summary>
    bool Confirm(string title, string message);

    /// <summary>Information popover (single OK button).</summary>
    void Info(string title, string message);
}
