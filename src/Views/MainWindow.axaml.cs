using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using ProjectHub.ViewModels;

namespace ProjectHub.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// The list is read when the window opens and again whenever it is activated, so a rename made
    /// in a details window shows once the user is back here.
    /// </summary>
    public MainWindow()
    {
        InitializeComponent();
        Opened += async (_, _) => await LoadProjectsAsync();
        Activated += async (_, _) => await LoadProjectsAsync();
    }

    private Task LoadProjectsAsync() =>
        DataContext is MainWindowViewModel viewModel ? viewModel.LoadProjectsAsync() : Task.CompletedTask;
}
