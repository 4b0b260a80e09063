/*
 * Shows the sign-in window, bound to the LoginViewModel it is given.
 */
using System.Windows;
using Seltefen.App.ViewModels;

namespace Seltefen.App.Views;

public partial class LoginWindow : Window
{
    public LoginWindow(LoginViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
    }
}
