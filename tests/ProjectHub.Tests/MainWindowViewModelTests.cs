/*
 * Drives MainWindowViewModel through its commands against a real ProjectRepository stored in a
 * temporary folder, with recording fakes for the launcher, window service, folder picker and
 * import dialog. Each test writes files with TempFolder, seeds or imports projects, runs commands,
 * and then checks both the view model's rows and what the repository reads back, so shown state
 * and stored state are checked together. Import tests use the real ProjectDiscoveryService and
 * LanguageDetectionService, so the expected languages and project types come from actually
 * scanning the marker files written to disk.
 */
using ProjectHub.Data;
using ProjectHub.Models;
using ProjectHub.Services;
using ProjectHub.ViewModels;

namespace ProjectHub.Tests;

public class MainWindowViewModelTests
{
    /// <summary>
    /// Each optional argument falls back to a fresh fake. A null pickedFolder makes the picker
    /// return null, which is how "no folder chosen" is simulated. A ScriptedImportDialog built with
    /// no names cancels.
    /// </summary>
    private static MainWindowViewModel Create(ProjectRepository repository, IPlatformLauncher? launcher = null, IWindowService? windows = null, string? pickedFolder = null, IImportRootFolderDialogService? dialog = null) =>
        new(repository, launcher ?? new RecordingLauncher(), windows ?? new RecordingWindowService(), new FixedFolderPicker(pickedFolder),
            dialog ?? new ScriptedImportDialog(), new ProjectDiscoveryService(), new LanguageDetectionService());

    [Fact]
    public async Task OpenInVsCode_UsesPreferredPath_AndMarksTheRowOpened()
    {
        using var temp = new TempFolder();
        var folder = temp.Files("App", "App.sln", "Program.cs");
        var repository = temp.NewRepository();
        await repository.SaveProjectAsync(new ProjectModel { Name = "App", Path = folder });
        var launcher = new RecordingLauncher();
        var windows = new RecordingWindowService();
        var viewModel = Create(repository, launcher, windows);
        await viewModel.LoadProjectsAsync();
        var row = Assert.Single(viewModel.Projects);

        // The same row goes through both commands. The launcher records a "code <folder>
        // <preferred>" string and the window service records the model it was handed.
        await viewModel.OpenInVsCodeCommand.ExecuteAsync(row);
        await viewModel.OpenDetailsCommand.ExecuteAsync(row);

        // The preferred path is the .sln at the folder root, not Program.cs, so the expected
        // string ends with the full App.sln path.
        Assert.Equal($"code {folder} {Path.Combine(folder, "App.sln")}", Assert.Single(launcher.Calls));
        // "Never" is the display text before any open, so it must have changed once the row was
        // opened.
        Assert.NotEqual("Never", row.LastOpenedDisplay);
        // The row's open time must equal what the repository reads back, which shows the time was
        // stored and not only displayed.
        Assert.Equal(row.LastOpenedAtUtc, Assert.Single(await repository.GetProjectsAsync()).LastOpenedAtUtc);
        Assert.Equal(folder, Assert.Single(windows.Opened).Path);
    }

    [Fact]
    public async Task Import_SavesTickedProjects_OnceEach()
    {
        using var temp = new TempFolder();
        // The files give App a .csproj, web a package.json, tool a requirements.txt, and
        // node_modules a package.json of its own; the assertion on Shown shows that the
        // node_modules one is never offered.
        var root = temp.Files("work", "App/App.csproj", "App/Program.cs", "web/package.json", "web/index.ts", "tool/requirements.txt", "node_modules/x/package.json");
        var repository = temp.NewRepository();
        // Only App and web are ticked, so tool is offered but never saved.
        var dialog = new ScriptedImportDialog("App", "web");
        var viewModel = Create(repository, pickedFolder: root, dialog: dialog);

        await viewModel.ImportCommand.ExecuteAsync(null);
        // A second import of the same folder shows the dialog again; the single rows per name
        // below show that re-importing the same paths adds no duplicates.
        await viewModel.ImportCommand.ExecuteAsync(null);

        // Only the first run's three names are compared, sorted, so discovery order does not
        // matter.
        Assert.Equal(["App", "tool", "web"], dialog.Shown.Take(3).Order());
        var saved = (await repository.GetProjectsAsync()).OrderBy(project => project.Name).ToArray();
        Assert.Equal(["App", "web"], saved.Select(project => project.Name));
        // Languages come from detection: App's .cs file gives "C#" and web's .ts file gives
        // "JavaScript/TypeScript".
        Assert.Equal(["C#", "JavaScript/TypeScript"], saved.Select(project => project.LanguagesCsv));
        Assert.Equal([".NET", "Node"], saved.Select(project => project.ProjectType));
        // Each saved project carries the picked folder's last segment, "work", as its root folder
        // name and the full picked path.
        Assert.All(saved, project => Assert.Equal(("work", root), (project.RootFolderName, project.RootFolderPath)));
        Assert.Equal(["App", "web"], viewModel.Projects.Select(item => item.Name));
    }

    [Fact]
    public async Task Import_CancelledOrNoFolder_SavesNothing()
    {
        using var temp = new TempFolder();
        var root = temp.Files("work", "web/package.json");
        var repository = temp.NewRepository();
        var dialog = new ScriptedImportDialog();

        // The first run picks a folder but the dialog cancels. The second run picks nothing, so
        // the dialog is never shown, and Shown therefore holds only the first run's "web".
        await Create(repository, pickedFolder: root, dialog: dialog).ImportCommand.ExecuteAsync(null);
        await Create(repository, pickedFolder: null, dialog: dialog).ImportCommand.ExecuteAsync(null);

        Assert.Equal(["web"], dialog.Shown);
        Assert.Empty(await repository.GetProjectsAsync());
    }

    [Fact]
    public async Task Filters_NarrowByLanguageAndRootFolder_AndKeepTicksOnReload()
    {
        using var temp = new TempFolder();
        var repository = temp.NewRepository();
        // These root folders exist only in the database, so filtering works purely on stored data.
        var work = await repository.SaveRootFolderAsync(new RootFolderModel { Name = "work", Path = "/work" });
        var home = await repository.SaveRootFolderAsync(new RootFolderModel { Name = "home", Path = "/home" });
        await repository.SaveProjectAsync(new ProjectModel { Name = "a", Path = "/work/a", LanguagesCsv = "C#, Web", RootFolderId = work });
        await repository.SaveProjectAsync(new ProjectModel { Name = "b", Path = "/home/b", LanguagesCsv = "Python", RootFolderId = home });
        await repository.SaveProjectAsync(new ProjectModel { Name = "c", Path = "/home/c", LanguagesCsv = "Web", RootFolderId = home });
        var viewModel = Create(repository);
        await viewModel.LoadProjectsAsync();
        // Options are the distinct entries split out of each LanguagesCsv ("C#, Web", "Python",
        // "Web"), sorted.
        Assert.Equal(["C#", "Python", "Web"], viewModel.LanguageFilters.Select(option => option.Language));

        // Setting IsSelected alone refilters Projects; no command or reload is run.
        viewModel.LanguageFilters.Single(option => option.Language == "Web").IsSelected = true;
        Assert.Equal(["a", "c"], viewModel.Projects.Select(item => item.Name));
        // Filters combine: Web together with the home root leaves only c.
        viewModel.RootFolderFilters.Single(option => option.RootFolderName == "home").IsSelected = true;
        Assert.Equal(["c"], viewModel.Projects.Select(item => item.Name));

        // A reload keeps the ticked options, so the list stays at c.
        await viewModel.LoadProjectsAsync();
        Assert.Equal(["c"], viewModel.Projects.Select(item => item.Name));
        // Unticking Web leaves only the home filter, so b and c both show.
        viewModel.LanguageFilters.Single(option => option.Language == "Web").IsSelected = false;
        Assert.Equal(["b", "c"], viewModel.Projects.Select(item => item.Name));
    }
}
