/*
 * Opens a separate details window for a project each time it is called. Each window gets its own
 * view model, built from the project, launcher, git service and repository. The view model loads
 * its data after the window opens and is disposed when the window closes. The returned task
 * completes as soon as the window is shown, not when it closes.
 */
using Avalonia.Controls;
using ProjectHub.Data;
using ProjectHub.Models;
using ProjectHub.ViewModels;
using ProjectHub.Views;

namespace ProjectHub.Services;

public sealed class WindowService : IWindowService
{
    private readonly Func<Window?> _ownerAccessor;
    private readonly IPlatformLauncher _platformLauncher;
    private readonly IGitService _gitService;
    private readonly ProjectRepository _repository;

    public WindowService(
        Func<Window?> ownerAccessor,
        IPlatformLauncher platformLauncher,
        IGitService gitService,
        ProjectRepository repository)
    {
        _ownerAccessor = ownerAccessor;
        _platformLauncher = platformLauncher;
        _gitService = gitService;
        _repository = repository;
    }

    public Task OpenProjectDetailsAsync(ProjectModel project)
    {
        var viewModel = new ProjectDetailsViewModel(project, _platformLauncher, _gitService, _repository);
        var window = new ProjectDetailsWindow
        {
            DataContext = viewModel
        };
        // Loading starts only once the window is on screen, so it can show before its data
        // arrives.
        window.Opened += async (_, _) => await viewModel.InitializeAsync();
        // Ties the view model's lifetime to this window, so whatever it holds is released when the
        // window closes.
        window.Closed += (_, _) => viewModel.Dispose();
        var owner = _ownerAccessor();
        if (owner is not null)
        {
            // The window is owned by the current main window but is not modal, so several details
            // windows can be open at once.
            window.Show(owner);
        }
        else
        {
            window.Show();
        }

        return Task.CompletedTask;
    }
}
