/*
 * Collects the asynchronous interfaces for picking a folder, showing the import dialog for
 * projects discovered under a root folder, showing errors, opening a folder, VS Code or a
 * terminal, and opening project details.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using ProjectHub.Models;
using ProjectHub.ViewModels;
using ProjectHub.Views;
using System.Threading.Tasks;

namespace ProjectHub.Services;

#region 公開インターフェース

public interface IFolderPicker
{
    /// <summary>
    /// This and the import dialog return nullable results, so callers must handle null.
    /// </summary>
    Task<string?> PickFolderAsync();
}

public interface IImportRootFolderDialogService
{
    Task<ImportProjectsDialogResult?> ShowImportDialogAsync(string rootFolderPath, System.Collections.Generic.IReadOnlyList<DiscoveredProjectModel> discoveredProjects);
}

public interface IUserMessageService
{
    Task ShowErrorAsync(string title, string message);
}

public interface IPlatformLauncher
{
    Task OpenFolderAsync(string path);
    Task OpenInVSCodeAsync(string folderPath, string? preferredPath = null);
    Task OpenTerminalAsync(string folderPath);
}

public interface IWindowService
{
    Task OpenProjectDetailsAsync(ProjectModel project);
}

#endregion
