using System.Windows;
using Seltefen.App.ViewModels;

namespace Seltefen.App.Views;

public partial class CreateStrategyWindow : Window
{
    public CreateStrategyWindow(CreateStrategyViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
        // Subscribed on load, after the dialog service's own handler, so it sees the result first.
        Loaded += async (_, _) =>
        {
            vm.Completed += (_, _) => Close();
            await vm.LoadAsync(CancellationToken.None);
        };
    }
}
