/*
 * Checks ProjectRepository's storage rules directly. Saving is keyed by path, so saving the same
 * project or root folder again returns the existing id and updates that row in place. Dates, the
 * open time and renames survive a reread through a new instance on the same file.
 */
using ProjectHub.Models;

namespace ProjectHub.Tests;

public class ProjectRepositoryTests
{
    [Fact]
    public async Task SavingOnePathTwice_KeepsOneRowWithItsRootFolder()
    {
        using var temp = new TempFolder();
        var repository = temp.NewRepository();
        var added = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        var rootId = await repository.SaveRootFolderAsync(new RootFolderModel { Name = "work", Path = "/src/work", AddedAtUtc = added, LastScannedAtUtc = added });
        // Saving the same root folder again returns the same id instead of adding a row.
        Assert.Equal(rootId, await repository.SaveRootFolderAsync(new RootFolderModel { Name = "work", Path = "/src/work", AddedAtUtc = added, LastScannedAtUtc = added }));

        var project = new ProjectModel { Name = "App", Path = "/src/work/App", LanguagesCsv = "C#", AddedAtUtc = added, LastModifiedAtUtc = added, RootFolderId = rootId, ProjectType = ".NET" };
        var firstId = await repository.SaveProjectAsync(project);
        project.LanguagesCsv = "C#, Web";
        // AddedAtUtc is changed before the second save, yet the original value is expected back:
        // the first added time is kept while LanguagesCsv is overwritten.
        project.AddedAtUtc = added.AddDays(1);
        var secondId = await repository.SaveProjectAsync(project);

        var saved = Assert.Single(await repository.GetProjectsAsync());
        Assert.Equal(firstId, secondId);
        Assert.Equal("C#, Web", saved.LanguagesCsv);
        Assert.Equal(added, saved.AddedAtUtc);
        // The stored time must come back marked Utc, not Unspecified.
        Assert.Equal(DateTimeKind.Utc, saved.AddedAtUtc.Kind);
        Assert.Equal(("work", "/src/work"), (saved.RootFolderName, saved.RootFolderPath));
        // The open time stays null until an open is recorded.
        Assert.Null(saved.LastOpenedAtUtc);
    }

    [Fact]
    public async Task LastOpenedAndRename_AreKeptInTheFile()
    {
        using var temp = new TempFolder();
        var repository = temp.NewRepository();
        var id = await repository.SaveProjectAsync(new ProjectModel { Name = "Old", Path = "/p" });
        var opened = new DateTime(2026, 5, 6, 7, 8, 9, DateTimeKind.Utc);

        await repository.UpdateLastOpenedAsync(id, opened);
        // RenameProject is synchronous, unlike the other repository calls here.
        repository.RenameProject(id, "New");

        var saved = Assert.Single(await temp.NewRepository().GetProjectsAsync());
        Assert.Equal("New", saved.Name);
        Assert.Equal(opened, saved.LastOpenedAtUtc);
        // No RootFolderId was set, so there is no root folder name.
        Assert.Null(saved.RootFolderName);
    }
}
