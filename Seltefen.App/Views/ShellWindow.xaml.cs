/*
 * Shows the main window, with the given ShellViewModel as its data context.
 */
using System.Windows;
using Seltefen.App.ViewModels;

namespace Seltefen.App.Views;

public partial class ShellWindow : Window
{
    public ShellWindow(ShellViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
    }
}
