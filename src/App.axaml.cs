/*
 * Builds the main window and connects the app's services to it, but only under the classic desktop
 * lifetime. The window is created first so the Owner function can hand it to every dialog, picker
 * and message service. The repository and the platform launcher are each made once and shared by
 * the main view model and the window service.
 */
using System;
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using ProjectHub.Data;
using ProjectHub.Services;
using ProjectHub.ViewModels;
using ProjectHub.Views;

namespace ProjectHub;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var mainWindow = new MainWindow();
            // Returns the same window on every call, so dialogs and messages are always parented
            // to the main window.
            Window Owner() => mainWindow;

            // SpecialFolderOption.Create makes the local app data folder if it is missing; the
            // repository then creates the ProjectHub folder inside it.
            var databasePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                "ProjectHub", "projecthub.db");
            var repository = new ProjectRepository(databasePath);
            var platformLauncher = new PlatformLauncher(new UserMessageService(Owner));
            mainWindow.DataContext = new MainWindowViewModel(
                repository,
                platformLauncher,
                new WindowService(Owner, platformLauncher, new GitService(), repository),
                new AvaloniaFolderPicker(Owner),
                new ImportRootFolderDialogService(Owner),
                new ProjectDiscoveryService(),
                new LanguageDetectionService());
            desktop.MainWindow = mainWindow;
        }

        base.OnFrameworkInitializationCompleted();
    }
}
