/*
 * Opens modal windows for the app. The create-strategy dialog gets its view model from the service
 * provider and reports its outcome as a Task<bool>, while Confirm and Info wrap MessageBox over
 * the main window.
 */
using System.Windows;
using Seltefen.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace Seltefen.App.Services;

/// <summary>
/// Showing modal windows: the dialog's view model is resolved via IServiceProvider.
/// </summary>
public sealed class DialogService : IDialogService
{
    private readonly IServiceProvider _services;

    public DialogService(IServiceProvider services)
    {
        _services = services;
    }

    public Task<bool> ShowCreateStrategyAsync()
    {
        var vm = _services.GetRequiredService<CreateStrategyViewModel>();
        var window = new Views.CreateStrategyWindow(vm);

        var owner = Application.Current?.MainWindow;
        // WPF throws if the owner window has never been shown, so the main window becomes owner
        // only once it has loaded.
        if (owner is { IsLoaded: true })
        {
            window.Owner = owner;
        }

        var tcs = new TaskCompletionSource<bool>();

        // Declared before it is assigned so the handler can unsubscribe itself after the first
        // completion.
        EventHandler<bool>? onCompleted = null;
        onCompleted = (_, success) =>
        {
            vm.Completed -= onCompleted;
            tcs.TrySetResult(success);
        };

        vm.Completed += onCompleted;
        // Closing the window without completing gives false; TrySetResult lets whichever of the
        // two events fires first decide the result, and the later one changes nothing.
        window.Closed += (_, _) => tcs.TrySetResult(false);

        // ShowDialog blocks until the window closes, so the returned task has already completed.
        window.ShowDialog();
        return tcs.Task;
    }

    // Simple yes/no confirmation via the system modal window.
    public bool Confirm(string title, string message) =>
        MessageBox.Show(Application.Current.MainWindow, message, title,
            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes;

    // Informational message via the system modal window.
    public void Info(string title, string message) =>
        MessageBox.Show(Application.Current.MainWindow, message, title, MessageBoxButton.OK, MessageBoxImage.Information);
}
