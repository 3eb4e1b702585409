/*
 * Shows the import dialog for discovered projects and turns its outcome into one awaited result.
 * The view model's Completed event and the window's Closed event both try to set a single
 * TaskCompletionSource, and whichever gets there first decides the result. Closing the window
 * without completing therefore reads as a cancelled import with no projects. With no owner window,
 * no dialog is shown and all discovered projects are returned, confirmed only if the list is
 * non-empty.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Controls;
using ProjectHub.Models;
using ProjectHub.Views;
using ProjectHub.ViewModels;

namespace ProjectHub.Services;

public sealed class ImportRootFolderDialogService(Func<Window?> ownerAccessor) : IImportRootFolderDialogService
{
    public async Task<ImportProjectsDialogResult> ShowImportDialogAsync(string rootFolderPath, IReadOnlyList<DiscoveredProjectModel> discoveredProjects)
    {
        var owner = ownerAccessor();
        if (owner is null)
        {
            return new ImportProjectsDialogResult
            {
                IsConfirmed = discoveredProjects.Count > 0,
                SelectedProjects = discoveredProjects
            };
        }

        var viewModel = new ImportProjectsViewModel(rootFolderPath, discoveredProjects);
        var dialog = new ImportProjectsWindow
        {
            DataContext = viewModel
        };
        var completion = new TaskCompletionSource<ImportProjectsDialogResult>();

        void OnCompleted(object? sender, ImportProjectsDialogResult result)
        {
            // Close raises Closed, whose TrySetResult then fails, so the completed result stands.
            if (completion.TrySetResult(result))
            {
                dialog.Close();
            }
        }

        viewModel.Completed += OnCompleted;
        dialog.Closed += (_, _) =>
        {
            completion.TrySetResult(new ImportProjectsDialogResult
            {
                IsConfirmed = false,
                SelectedProjects = []
            });
        };

        // The ShowDialog task is discarded because the result comes from the completion source
        // instead.
        _ = dialog.ShowDialog(owner);
        return await completion.Task;
    }
}
