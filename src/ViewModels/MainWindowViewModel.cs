/*
 * Drives the main window. It loads saved projects, builds language and root folder filter options
 * from them, and shows the projects that pass the ticked filters. Importing picks a folder and
 * scans it, showing progress in ScanStatus. The user confirms the found projects in a dialog, and
 * the projects are then saved off the UI thread and the list reloaded. The open commands launch
 * the folder or VS Code, then record the open time both in the item and in the database.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ProjectHub.Data;
using ProjectHub.Models;
using ProjectHub.Services;

namespace ProjectHub.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    private readonly ProjectRepository _repository;
    private readonly IPlatformLauncher _platformLauncher;
    private readonly IWindowService _windowService;
    private readonly IFolderPicker _folderPicker;
    private readonly IImportRootFolderDialogService _importDialogService;
    private readonly ProjectDiscoveryService _discoveryService;
    private readonly LanguageDetectionService _languageDetectionService;
    /// <summary>
    /// Every loaded project, sorted by name; ApplyFilters draws from it, and each load replaces it
    /// as a whole.
    /// </summary>
    private IReadOnlyList<ProjectItemViewModel> _allProjects = [];

    [ObservableProperty]
    private string scanStatus = string.Empty;

    public MainWindowViewModel(
        ProjectRepository repository,
        IPlatformLauncher platformLauncher,
        IWindowService windowService,
        IFolderPicker folderPicker,
        IImportRootFolderDialogService importDialogService,
        ProjectDiscoveryService discoveryService,
        LanguageDetectionService languageDetectionService)
    {
        _repository = repository;
        _platformLauncher = platformLauncher;
        _windowService = windowService;
        _folderPicker = folderPicker;
        _importDialogService = importDialogService;
        _discoveryService = discoveryService;
        _languageDetectionService = languageDetectionService;
    }

    /// <summary>
    /// The saved projects that pass the filters, sorted by name.
    /// </summary>
    public ObservableCollection<ProjectItemViewModel> Projects { get; } = [];

    public ObservableCollection<LanguageFilterOptionViewModel> LanguageFilters { get; } = [];

    public ObservableCollection<RootFolderFilterOptionViewModel> RootFolderFilters { get; } = [];

    /// <summary>
    /// Reads the saved projects and builds the filter options again, keeping their ticks.
    /// </summary>
    public async Task LoadProjectsAsync()
    {
        var models = await _repository.GetProjectsAsync();
        _allProjects = models
            .Select(ProjectItemViewModel.FromModel)
            .OrderBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
            .ToArray();

        // Ticks are captured by value before the options are rebuilt, so an option with the same
        // language or root folder name comes back ticked. A ticked value that no longer occurs is
        // dropped.
        var tickedLanguages = LanguageFilters.Where(option => option.IsSelected).Select(option => option.Language).ToHashSet();
        var tickedRootFolders = RootFolderFilters.Where(option => option.IsSelected).Select(option => option.RootFolderName).ToHashSet();
        LanguageFilters.Clear();
        // Languages are merged ignoring case, so C# and c# give a single option, and the options
        // are listed in case-insensitive order.
        foreach (var language in _allProjects.SelectMany(item => item.Languages).Distinct(StringComparer.OrdinalIgnoreCase).Order(StringComparer.OrdinalIgnoreCase))
        {
            var option = new LanguageFilterOptionViewModel(language, tickedLanguages.Contains(language));
            // Any property change on an option reruns the filter, so ticking or unticking updates
            // Projects at once.
            option.PropertyChanged += (_, _) => ApplyFilters();
            LanguageFilters.Add(option);
        }

        RootFolderFilters.Clear();
        // OfType<string> drops projects without a root folder, so they get no option.
        foreach (var rootFolderName in _allProjects.Select(item => item.RootFolderName).OfType<string>().Distinct().Order(StringComparer.OrdinalIgnoreCase))
        {
            var option = new RootFolderFilterOptionViewModel(rootFolderName, tickedRootFolders.Contains(rootFolderName));
            option.PropertyChanged += (_, _) => ApplyFilters();
            RootFolderFilters.Add(option);
        }

        ApplyFilters();
    }

    /// <summary>
    /// A project shows when it has a ticked language or none is ticked, and its root folder is
    /// ticked or none is ticked.
    /// </summary>
    private void ApplyFilters()
    {
        var languages = LanguageFilters.Where(option => option.IsSelected).Select(option => option.Language).ToArray();
        var rootFolders = RootFolderFilters.Where(option => option.IsSelected).Select(option => option.RootFolderName).ToArray();
        Projects.Clear();
        foreach (var item in _allProjects)
        {
            // Projects is rebuilt from scratch on each call, and a project without a root folder
            // is hidden whenever any root folder is ticked. Example: with C# and Work ticked, a
            // C#/Web project under Work shows, while the same project under Home does not.
            if ((languages.Length == 0 || item.Languages.Any(language => languages.Contains(language, StringComparer.OrdinalIgnoreCase))) &&
                (rootFolders.Length == 0 || rootFolders.Contains(item.RootFolderName)))
            {
                Projects.Add(item);
            }
        }
    }

    [RelayCommand]
    private async Task ImportAsync()
    {
        var rootFolderPath = await _folderPicker.PickFolderAsync();
        // A cancelled picker returns null and ends the import.
        if (rootFolderPath is null)
        {
            return;
        }

        IReadOnlyList<DiscoveredProjectModel> discovered;
        try
        {
            // Progress<T> posts each report to the synchronization context that was current when
            // it was created, so ScanStatus is set there and not from the scanning thread.
            var progress = new Progress<ProjectDiscoveryProgress>(report =>
                ScanStatus = $"Scanning: {report.ScannedDirectoryCount} folders scanned, {report.FoundProjectCount} projects found");
            discovered = await _discoveryService.DiscoverProjectsAsync(rootFolderPath, progress: progress);
        }
        finally
        {
            // The status is cleared whether the scan finishes or throws; an exception still leaves
            // the method before the dialog opens.
            ScanStatus = string.Empty;
        }

        var result = await _importDialogService.ShowImportDialogAsync(rootFolderPath, discovered);
        // Covers both a null result and a dialog closed without confirming; nothing is saved in
        // either case.
        if (result is not { IsConfirmed: true })
        {
            return;
        }

        // Saving runs on a pool thread because, for every project, it detects languages, reads
        // folder times and writes to SQLite. The reload afterwards rebuilds the filters from the
        // new rows.
        await Task.Run(() => SaveImportedProjectsAsync(rootFolderPath, result.SelectedProjects));
        await LoadProjectsAsync();
    }

    private async Task SaveImportedProjectsAsync(string rootFolderPath, IReadOnlyList<DiscoveredProjectModel> projects)
    {
        // One timestamp serves the root folder and all its projects in this import.
        var now = DateTime.UtcNow;
        // Importing the same folder path again reuses its row id, so the projects keep pointing to
        // it.
        var rootFolderId = await _repository.SaveRootFolderAsync(new RootFolderModel
        {
            Name = new DirectoryInfo(rootFolderPath).Name,
            Path = rootFolderPath,
            AddedAtUtc = now,
            LastScannedAtUtc = now
        });

        foreach (var project in projects)
        {
            await _repository.SaveProjectAsync(new ProjectModel
            {
                Name = project.Name,
                Path = project.Path,
                ProjectType = project.ProjectType,
                LanguagesCsv = string.Join(", ", _languageDetectionService.DetectLanguages(project.Path)),
                AddedAtUtc = now,
                LastModifiedAtUtc = Directory.GetLastWriteTimeUtc(project.Path),
                RootFolderId = rootFolderId
            });
        }
    }

    [RelayCommand]
    private Task OpenDetailsAsync(ProjectItemViewModel item)
    {
        return _windowService.OpenProjectDetailsAsync(item.ToModel());
    }

    [RelayCommand]
    private async Task OpenFolderAsync(ProjectItemViewModel item)
    {
        await _platformLauncher.OpenFolderAsync(item.Path);
        // The open is marked only after the launcher call returns; if that call throws, no open
        // time is recorded.
        await MarkOpenedAsync(item);
    }

    [RelayCommand]
    private async Task OpenInVsCodeAsync(ProjectItemViewModel item)
    {
        // Passes both the project folder and the path that discovery resolves as the preferred one
        // to open.
        await _platformLauncher.OpenInVSCodeAsync(item.Path, _discoveryService.ResolvePreferredOpenPath(item.Path));
        await MarkOpenedAsync(item);
    }

    private async Task MarkOpenedAsync(ProjectItemViewModel item)
    {
        var openedAtUtc = DateTime.UtcNow;
        // The item is updated first, so the list shows the new time while the database write is
        // still pending.
        item.MarkOpened(openedAtUtc);
        await _repository.UpdateLastOpenedAsync(item.Id, openedAtUtc);
    }
}
